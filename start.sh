#!/usr/bin/env bash
# Installs what is missing, builds, and serves SyncronizationDevice.aspx at http://127.0.0.1:8080/
# (MariaDB, the Biostar API server's stand-in, then nginx with fastcgi-mono-server4 standing in for IIS); its state lives in .run/.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD run=$PWD/.run url=http://127.0.0.1:8080/SyncronizationDevice.aspx

# Waits up to two minutes for a command to succeed.
wait_for() {
    for try in $(seq 240); do "$@" >/dev/null 2>&1 && return; sleep 0.5; done
    echo "start.sh: gave up waiting for: $*" >&2; exit 1
}

need=""
for cmd in mono:mono-complete fastcgi-mono-server4:mono-fastcgi-server4 nginx:nginx-light mariadbd:mariadb-server; do
    command -v "${cmd%%:*}" >/dev/null 2>&1 || need="$need ${cmd#*:}"
done
if [ -n "$need" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi

dotnet build src
mkdir -p "$run/nginx" "$run/eventlog"
mcs -nologo -out:"$run/BiostarApi.exe" -r:System.Web.Extensions stubs/BiostarApi/BiostarApi.cs

# Stop what an earlier run started.
for pidfile in "$run"/*.pid "$run"/nginx/nginx.pid; do
    [ -f "$pidfile" ] || continue
    pid=$(cat "$pidfile")
    kill "$pid" 2>/dev/null || true
    while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
    rm -f "$pidfile"
done

# The Biostar API server's stand-in, with the login of the API row in db/schema.sql.
setsid mono "$run/BiostarApi.exe" 8091 admin biostar >>"$run/biostar-api.log" 2>&1 &
echo $! >"$run/biostar-api.pid"
wait_for curl -s -o /dev/null http://127.0.0.1:8091/

if [ ! -d "$run/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$run/mysql" --user=root >"$run/mariadb-install.log"
fi
setsid mariadbd --no-defaults --user=root --datadir="$run/mysql" --socket="$run/mysqld.sock" \
    --pid-file="$run/mariadb.pid" --bind-address=127.0.0.1 --port=3307 --log-error="$run/mariadb.log" &
wait_for mariadb-admin --socket="$run/mysqld.sock" ping
mariadb --socket="$run/mysqld.sock" <db/schema.sql

MONO_EVENTLOG_TYPE=local:$run/eventlog setsid fastcgi-mono-server4 --applications=/:"$root/src" \
    --socket=tcp:127.0.0.1:9000 --logfile="$run/fastcgi.log" >"$run/fastcgi.out" 2>&1 &
echo $! >"$run/fastcgi.pid"
nginx -p "$run/nginx/" -c "$root/conf/nginx.conf"

wait_for curl -sf -o /dev/null "$url"
echo "$url"
