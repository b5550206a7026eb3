#!/usr/bin/env bash
# Builds the solution, runs every xunit test under Mono and prints "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
export MONO_REGISTRY_PATH="$PWD/.registry"
dotnet build SplusManager.slnx -nologo -v q || { echo "build failed"; exit 1; }
packages=$(dotnet nuget locals global-packages -l | sed "s/^global-packages: //")
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
rm -f obj/test-results.xml
mono "$runner" bin/SplusManager.Tests.dll -noshadow -xml obj/test-results.xml "$@"
[ -f obj/test-results.xml ] || { echo "0 passed, 0 failed"; exit 1; }
read -r passed failed <<<"$(python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("obj/test-results.xml").getroot().find("assembly")
print(a.get("passed"), int(a.get("failed")) + int(a.get("errors", 0)))
PY
)"
echo "$passed passed, $failed failed"
[ "$failed" = 0 ] && [ "$passed" -gt 0 ]
