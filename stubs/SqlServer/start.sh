#!/usr/bin/env bash
# Starts PostgreSQL (Debian's cluster 15/main), creates the role and database that the SQL Server
# stand-in uses, and starts the stand-in unless it already listens. Run it as root.
set -e
here=$(cd "$(dirname "$0")" && pwd)
if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
pg_ctlcluster 15 main start >/dev/null 2>&1 || pg_ctlcluster 15 main status >/dev/null
psql_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -tAc "$1"; }
[ "$(psql_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'diagnostics'")" = 1 ] ||
    psql_postgres "CREATE ROLE diagnostics LOGIN PASSWORD 'diagnostics'"
[ "$(psql_postgres "SELECT 1 FROM pg_database WHERE datname = 'diagnostics'")" = 1 ] ||
    psql_postgres "CREATE DATABASE diagnostics OWNER diagnostics"
port=$(grep -oP 'key="Port" value="\K[0-9]+' "$here/App.config")
if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
    nohup mono "$here/bin/Debug/net48/SqlServer.exe" > "${TMPDIR:-/tmp}/sqlserver-stand-in.log" 2>&1 &
    for _ in $(seq 50); do
        (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && exit 0
        sleep 0.2
    done
    echo "The SQL Server stand-in did not start: see ${TMPDIR:-/tmp}/sqlserver-stand-in.log" >&2
    exit 1
fi
