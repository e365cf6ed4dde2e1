#!/usr/bin/env bash
# Stops what scripts/start.sh started, by pid (PostgreSQL's cluster is left running).
cd "$(dirname "$0")/../run" 2>/dev/null || exit 0
for p in nginx fastcgi proxy; do
  [ -f "$p.pid" ] && kill "$(cat "$p.pid")" 2>/dev/null
  rm -f "$p.pid"
done
exit 0
