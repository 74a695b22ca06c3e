#!/bin/bash
# Starts the program under Mono: builds the exe first when out/ValbeVio.exe is missing, lets the
# code's backslash paths work (MONO_IOMAP=all) and, when DISPLAY is unset, runs it on its own Xvfb.
# On this machine the licence check refuses (the licence stand-ins never grant): see the README.
cd "$(dirname "$0")/.."
if [ ! -f out/ValbeVio.exe ]; then
  dotnet build ValbeVio/ValbeVio.csproj -nologo -v q -clp:ErrorsOnly || exit 1
fi
export MONO_IOMAP=all
if [ -z "$DISPLAY" ]; then
  Xvfb :88 -screen 0 1280x1024x24 >/dev/null 2>&1 &
  xvfb=$!
  trap 'kill $xvfb 2>/dev/null' EXIT
  export DISPLAY=:88
  sleep 1
  # Nobody can answer a dialog on this private display: give the program a minute, then stop it.
  timeout "${VALBEVIO_TIMEOUT:-60}" mono out/ValbeVio.exe "$@"
  exit $?
fi
exec mono out/ValbeVio.exe "$@"
