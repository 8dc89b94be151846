# Sourced by start.sh and test.sh: makes this machine the host PSM was.
# The game runs under Mono (Debian's mono-devel); PSM served the app's files at /Application and
# a writable folder at /Documents, and accepted '\' in paths (MONO_IOMAP=all does that here).
if ! command -v mono >/dev/null 2>&1; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel || exit 1
fi
export MONO_IOMAP=all
# mount_psm_folders OUTPUT_DIR: links /Application to OUTPUT_DIR/Application, creates /Documents.
mount_psm_folders() {
    ln -sfn "$(cd "$1" && pwd)/Application" /Application && mkdir -p /Documents
}
