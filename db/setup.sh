#!/usr/bin/env bash
# Prepares the PostgreSQL database that AppDataConnection connects to
# (Host=localhost;Username=postgres;Password=CHANGE_ME;Database=servicioconsultas): installs
# Debian's postgresql where it is missing, starts the cluster on port 5432, sets the postgres
# role's password, creates servicioconsultas and loads db/schema.sql. Run as root; safe to run again.
set -e
cd "$(dirname "$0")"

if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi

read -r version name _ status _ < <(pg_lsclusters -h | awk '$3 == 5432') || true
if [ -z "$version" ]; then
    pg_createcluster --start -p 5432 "$(ls /usr/lib/postgresql | sort -V | tail -1)" main
elif [[ $status != online* ]]; then
    # A server that was killed leaves its socket lock behind, and while its pid is a zombie or
    # taken by another process, the new server refuses to start; drop the lock unless that pid
    # runs postgres, by the test pg_ctlcluster applies to postmaster.pid.
    lock=/var/run/postgresql/.s.PGSQL.5432.lock
    if [ -f "$lock" ] && ! tr '\0' ' ' < "/proc/$(head -1 "$lock")/cmdline" 2>/dev/null | grep -qw postgres; then
        rm -f "$lock"
    fi
    pg_ctlcluster "$version" "$name" start
fi

psql_postgres() { runuser -u postgres -- env PGOPTIONS="-c client_min_messages=warning" psql -X -q -v ON_ERROR_STOP=1 "$@"; }

psql_postgres -c "ALTER ROLE postgres PASSWORD 'CHANGE_ME'"
if [ -z "$(psql_postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'servicioconsultas'")" ]; then
    psql_postgres -c "CREATE DATABASE servicioconsultas"
fi
psql_postgres -d servicioconsultas < schema.sql
