#!/usr/bin/env bash
# Runs one library example of examples/: scripts/example.sh ini | helpers | querytemplet
# Builds and starts everything (scripts/start.sh: the query templates read the database), compiles the
# example against src/bin/WMSService.dll with src/Web.config as its configuration, runs it (the query
# templates' WinForms grid under Xvfb, installed when missing) and stops what it started.
set -euo pipefail
cd "$(dirname "$0")/.."
name=${1:?usage: scripts/example.sh ini|helpers|querytemplet}
run=mono
if [ "$name" = querytemplet ]; then
  command -v xvfb-run >/dev/null || { apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q xvfb; } >/dev/null
  run="xvfb-run -a mono"
fi
scripts/start.sh >/dev/null
trap scripts/stop.sh EXIT
mcs -nologo -out:src/bin/example-$name.exe -r:src/bin/WMSService.dll -r:src/bin/Newtonsoft.Json.dll \
  -r:System.Configuration -r:System.Web.Services -r:System.Windows.Forms -r:System.Drawing "examples/$name.cs"
cp src/Web.config src/bin/example-$name.exe.config
$run src/bin/example-$name.exe
