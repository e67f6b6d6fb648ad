#!/usr/bin/env bash
# Starts the whole site on http://127.0.0.1:8080/ with every stand-in it needs:
# PostgreSQL with the schema, the SQL Server, IO server and weather stand-ins, fastcgi-mono-server4 and nginx.
# Logs and pid files go to /tmp/webscada. A second run stops what the first started.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=/tmp/webscada
mkdir -p "$RUN"

for pidfile in "$RUN"/*.pid; do
    [ -f "$pidfile" ] || continue
    kill "$(cat "$pidfile")" 2>/dev/null || true
    rm -f "$pidfile"
done
sleep 1

# PostgreSQL, its webscada role and database, and the schema.
pg_ctlcluster 15 main start 2>/dev/null || true
su postgres -c "psql -q -c \"DO \\\$\\\$BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'webscada') THEN CREATE ROLE webscada LOGIN PASSWORD 'webscada'; END IF; END\\\$\\\$\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'webscada'\"" | grep -q 1 || su postgres -c "createdb -O webscada webscada"
PGPASSWORD=webscada PGOPTIONS="-c client_min_messages=warning" psql -h 127.0.0.1 -U webscada -d webscada -q -v ON_ERROR_STOP=1 -f src/WebScada/App_Data/schema.sql

# The site and the stand-ins.
[ -d src/WebScada/node_modules/echarts ] || npm install --prefix src/WebScada --no-audit --no-fund --no-package-lock
dotnet build src/WebScada/WebScada.csproj -v q -nologo
dotnet build stubs/SqlServer/SqlServer.csproj -v q -nologo -o "$RUN/sqlserver"
dotnet build stubs/IOServer/IOServer.csproj -v q -nologo -o "$RUN/ioserver"
dotnet build stubs/Weather/Weather.csproj -v q -nologo -o "$RUN/weather"

background() { # $1: name; the rest: the command
    local name=$1; shift
    nohup "$@" > "$RUN/$name.log" 2>&1 &
    echo $! > "$RUN/$name.pid"
}
background sqlserver dotnet "$RUN/sqlserver/SqlServer.dll" 14330 127.0.0.1 5432
background ioserver dotnet "$RUN/ioserver/IOServer.dll" "$ROOT/src/WebScada/Web.config"
background weather dotnet "$RUN/weather/Weather.dll" "$ROOT/src/WebScada/Web.config"
background fastcgi fastcgi-mono-server4 /applications=/:"$ROOT/src/WebScada/" /socket=tcp:127.0.0.1:9000
nginx -p "$ROOT/" -c deploy/nginx.conf

for i in $(seq 1 120); do
    if curl -sf -o /dev/null -m 60 http://127.0.0.1:8080/_default.aspx; then
        echo "site running on http://127.0.0.1:8080/"
        exit 0
    fi
    sleep 1
done
echo "site did not start; see $RUN" >&2
exit 1
