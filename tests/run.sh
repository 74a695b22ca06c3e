#!/bin/bash
# Builds every project and runs the xunit tests under Mono; last line: "N passed, N failed".
set -e
cd "$(dirname "$0")/.."
dotnet build ValbeVio.sln -nologo -v q -clp:ErrorsOnly -m
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48*/xunit.console.exe | head -1)
export MONO_IOMAP=all
if [ -z "$DISPLAY" ]; then
  n=87; while [ -e /tmp/.X$n-lock ]; do n=$((n+1)); done
  Xvfb :$n -screen 0 1280x1024x24 >/dev/null 2>&1 &
  xvfb=$!
  trap 'kill $xvfb 2>/dev/null' EXIT
  export DISPLAY=:$n
  sleep 1
fi
set +e
mono "$runner" out/tests/ValbeVio.Tests.dll -noshadow -appdomains denied -parallel none -xml out/tests/results.xml "$@" | tee out/tests/console.log
rc=${PIPESTATUS[0]}
set -e
python3 - <<'PY'
import xml.etree.ElementTree as ET
r = ET.parse('out/tests/results.xml').getroot()
p = f = s = 0
for a in r.iter('assembly'):
    p += int(a.get('passed', 0)); f += int(a.get('failed', 0)); s += int(a.get('skipped', 0))
print(f"{p} passed, {f} failed" + (f", {s} skipped" if s else ""))
PY
exit $rc
