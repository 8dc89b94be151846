#!/usr/bin/env bash
# Builds the game and starts it at DarkQuestVITA.AppMain.Main; it runs until stopped (Ctrl+C).
cd "$(dirname "$0")" || exit 1
. scripts/host.sh
dotnet build src/DarkQuestVITA.csproj -c Release || exit 1
out=src/bin/Release/net48
mount_psm_folders "$out" || exit 1
exec mono "$out/DarkQuestVITA.exe" "$@"
