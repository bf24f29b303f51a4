#!/usr/bin/env bash
# Installs what is missing, builds, and serves SyncronizationDevice.aspx at http://127.0.0.1:8080/
# (MariaDB, then nginx with fastcgi-mono-server4 standing in for IIS); its state lives in .run/.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD run=$PWD/.run

need=""
for cmd in mono:mono-complete fastcgi-mono-server4:mono-fastcgi-server4 nginx:nginx-light mariadbd:mariadb-server; do
    command -v "${cmd%%:*}" >/dev/null 2>&1 || need="$need ${cmd#*:}"
done
if [ -n "$need" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi

dotnet build src

# Stop what an earlier run started.
for pidfile in "$run"/*.pid "$run"/nginx/nginx.pid; do
    [ -f "$pidfile" ] || continue
    pid=$(cat "$pidfile")
    kill "$pid" 2>/dev/null || true
    while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
    rm -f "$pidfile"
done
mkdir -p "$run/nginx" "$run/eventlog"

if [ ! -d "$run/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$run/mysql" --user=root >"$run/mariadb-install.log"
fi
setsid mariadbd --no-defaults --user=root --datadir="$run/mysql" --socket="$run/mysqld.sock" \
    --pid-file="$run/mariadb.pid" --bind-address=127.0.0.1 --port=3307 --log-error="$run/mariadb.log" &
until mariadb-admin --socket="$run/mysqld.sock" ping >/dev/null 2>&1; do sleep 0.5; done
mariadb --socket="$run/mysqld.sock" <db/schema.sql

MONO_EVENTLOG_TYPE=local:$run/eventlog setsid fastcgi-mono-server4 --applications=/:"$root/src" \
    --socket=tcp:127.0.0.1:9000 --logfile="$run/fastcgi.log" >"$run/fastcgi.out" 2>&1 &
echo $! >"$run/fastcgi.pid"
nginx -p "$run/nginx/" -c "$root/conf/nginx.conf"

until curl -sf -o /dev/null http://127.0.0.1:8080/SyncronizationDevice.aspx; do sleep 1; done
echo "http://127.0.0.1:8080/SyncronizationDevice.aspx"
