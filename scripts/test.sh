#!/usr/bin/env bash
# Installs what is missing, builds, starts the service (scripts/start.sh), runs the xunit tests
# under Mono and ends with the line "N passed, N failed". Exits non-zero when a test fails.
set -uo pipefail
cd "$(dirname "$0")/.."
pkgs="mono-complete mono-fastcgi-server4 nginx-light postgresql odbc-postgresql unixodbc curl gcc libc6-dev"
missing=$(for p in $pkgs; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing || exit 1
fi
export MONO_IOMAP=all
scripts/start.sh || { tail -n 30 run/*.log; exit 1; }
dotnet build tests/WMSService.Tests/WMSService.Tests.csproj -nologo -v q -clp:ErrorsOnly -o tests/WMSService.Tests/bin/out || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
mono "$runner" tests/WMSService.Tests/bin/out/WMSService.Tests.dll -noappdomain -xml run/tests.xml "$@"
python3 - <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse("run/tests.xml").getroot().find("assembly")
total, failed = int(a.get("total")), int(a.get("failed")) + int(a.get("errors", 0))
print(f"{total - failed - int(a.get('skipped'))} passed, {failed} failed")
sys.exit(1 if failed or total == 0 else 0)
PY
status=$?
scripts/stop.sh
exit $status
