#!/usr/bin/env bash
# Starts the local PostgreSQL 15 cluster when it is down and makes the role and the databases
# that the gateway (database "gateway") and its tests (database "gateway_test") connect to.
set -e
if ! pg_lsclusters -h | awk '$1=="15" && $2=="main"' | grep -q online; then
    pg_ctlcluster 15 main start
fi
as_postgres() { if [ "$(id -un)" = postgres ]; then "$@"; else su postgres -c "$(printf '%q ' "$@")"; fi; }
if [ "$(as_postgres psql -tAc "SELECT 1 FROM pg_roles WHERE rolname='gateway'")" != 1 ]; then
    as_postgres psql -qc "CREATE ROLE gateway LOGIN PASSWORD 'gateway' CREATEDB"
fi
for db in gateway gateway_test; do
    if [ "$(as_postgres psql -tAc "SELECT 1 FROM pg_database WHERE datname='$db'")" != 1 ]; then
        as_postgres createdb -O gateway "$db"
    fi
done
