#!/usr/bin/env bash
# Builds the game, its stand-ins and the tests, and runs the tests (net48, hosted on Mono).
cd "$(dirname "$0")" || exit 1
. scripts/host.sh
dotnet build tests/DarkQuestVITA.Tests.csproj -c Release || exit 1
mount_psm_folders src/bin/Release/net48 || exit 1
dotnet test tests/DarkQuestVITA.Tests.csproj -c Release --no-build "$@"
