#!/usr/bin/env bash
# Builds WMSService.dll and starts everything on this machine: PostgreSQL, SQL Server's stand-in
# (stubs/sqlserver/proxy.py on 127.0.0.1:1433), a fresh database `wms` loaded with
# stubs/sqlserver/compat.sql and db/wms.sql, fastcgi-mono-server4 and nginx on 127.0.0.1:8080.
# Logs and pid files go to run/ (ignored by git). Stop with scripts/stop.sh. WMS_PORT, WMS_FCGI_PORT,
# WMS_PROXY_PORT and WMS_DB change the ports and database name (src/Web.config must match).
set -euo pipefail
cd "$(dirname "$0")/.."
root=$(pwd)
run=$root/run
mkdir -p "$run/tmp"
export MONO_IOMAP=all
port=${WMS_PORT:-8080} fcgi=${WMS_FCGI_PORT:-9000} proxy=${WMS_PROXY_PORT:-1433} db=${WMS_DB:-wms}

mkdir -p obj && gcc -shared -fPIC -O2 -o obj/libwmsprofile.so stubs/kernel32/profile.c  # kernel32's profile functions
dotnet build WMSService.csproj -nologo -v q -clp:ErrorsOnly

# PostgreSQL and the database
pg_ctlcluster 15 main start 2>/dev/null || true
for i in $(seq 1 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
DO $$ BEGIN IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'wms') THEN CREATE ROLE wms LOGIN PASSWORD 'wms'; END IF; END $$;
ALTER ROLE wms SUPERUSER;
SQL
"$root/scripts/stop.sh" >/dev/null 2>&1 || true
runuser -u postgres -- psql -q -c "DROP DATABASE IF EXISTS $db" -c "CREATE DATABASE $db OWNER wms ENCODING 'UTF8' TEMPLATE template0"

# SQL Server's stand-in
nohup python3 stubs/sqlserver/proxy.py "$proxy" >"$run/proxy.log" 2>&1 &
echo $! >"$run/proxy.pid"
for i in $(seq 1 30); do pg_isready -q -h 127.0.0.1 -p "$proxy" && break; sleep 0.5; done
export PGPASSWORD=wms
psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p 5432 -U wms -d "$db" -f stubs/sqlserver/compat.sql >"$run/schema.log"
psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$proxy" -U wms -d "$db" -f db/wms.sql >>"$run/schema.log"

# Web host: fastcgi-mono-server4 behind nginx, both on 127.0.0.1 only
nohup fastcgi-mono-server4 /applications=/:"$root/src/" /socket=tcp:127.0.0.1:$fcgi \
  /logfile="$run/fastcgi.log" >"$run/fastcgi.out" 2>&1 &
echo $! >"$run/fastcgi.pid"
sed -e "s|@ROOT@|$root|g; s|@PORT@|$port|; s|@FCGI@|$fcgi|" scripts/nginx.conf >"$run/nginx.conf"
nginx -c "$run/nginx.conf" -p "$run/"
for i in $(seq 1 60); do
  curl -fs -o /dev/null "http://127.0.0.1:$port/WMSService/WmsImpl.asmx" && break; sleep 1
done
echo "WMSService on http://127.0.0.1:$port/WMSService/WmsImpl.asmx"
