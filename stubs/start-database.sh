#!/usr/bin/env bash
# Stand-in for the Oracle server: starts this machine's PostgreSQL 15 and sets up the login batch,
# its database batch and the table batch_proctrack; a second run finds them there and adds nothing.
set -e
cd "$(dirname "$0")/.."
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
query() { runuser -u postgres -- psql -qAt -d "$1" -c "$2"; }
[ "$(query postgres "SELECT 1 FROM pg_roles WHERE rolname = 'batch'")" ] || query postgres "CREATE ROLE batch LOGIN PASSWORD 'batch'"
[ "$(query postgres "SELECT 1 FROM pg_database WHERE datname = 'batch'")" ] || query postgres "CREATE DATABASE batch OWNER batch"
[ "$(query batch "SELECT to_regclass('batch_proctrack')")" ] || PGPASSWORD=batch psql -qh localhost -U batch -f src/batch_proctrack.sql
