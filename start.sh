#!/bin/sh
# Starts the host example (example/AddinHost) on the sample machine in stubs/sample/: the stand-in file,
# and a scratch copy of the sample registry folder in .scratch/, made on the first run and kept, so that
# each run sees what the last one changed (delete .scratch/ to start over). HKCU lands in the same folder.
set -e
cd "$(dirname "$0")"
if [ ! -d .scratch/registry ]; then
  mkdir -p .scratch/home/.mono
  cp -r stubs/sample/registry .scratch/registry
  ln -s ../../registry .scratch/home/.mono/registry
fi
export EVRITRA_STUBS_FILE="${EVRITRA_STUBS_FILE:-$PWD/stubs/sample/stubs.json}"
export MONO_REGISTRY_PATH="$PWD/.scratch/registry" HOME="$PWD/.scratch/home"
[ "$1" = library ] && exec mono example/LibraryExample/bin/Debug/net48/LibraryExample.exe
exec mono example/AddinHost/bin/Debug/net48/AddinHost.exe "$@"
