#!/usr/bin/env bash
# Starts the local PostgreSQL 15 cluster and creates the role and database that
# src/appsettings.json names, and the sample report database bridatec_sample, if they are missing.
set -euo pipefail
cd "$(dirname "$0")/.."

version=$(pg_lsclusters -h | awk 'NR==1{print $1}')
cluster=$(pg_lsclusters -h | awk 'NR==1{print $2}')
if [ -z "$version" ]; then
  pg_createcluster 15 main
  version=15 cluster=main
fi
pg_ctlcluster "$version" "$cluster" start || true

psql_admin() { su postgres -c "psql -v ON_ERROR_STOP=1 -tAc \"$1\""; }
for i in $(seq 1 30); do psql_admin "select 1" >/dev/null 2>&1 && break; sleep 1; done

if [ "$(psql_admin "select 1 from pg_roles where rolname='bridatec'")" != "1" ]; then
  psql_admin "create role bridatec login createdb password 'bridatec'"
fi
# The tests drop their databases WITH (FORCE), which must also end an autovacuum worker there.
psql_admin "grant pg_signal_backend to bridatec" >/dev/null
if [ "$(psql_admin "select 1 from pg_database where datname='bridatec'")" != "1" ]; then
  psql_admin "create database bridatec owner bridatec"
fi
if [ "$(psql_admin "select 1 from pg_database where datname='bridatec_sample'")" != "1" ]; then
  psql_admin "create database bridatec_sample owner bridatec"
  PGPASSWORD=bridatec psql -h localhost -U bridatec -d bridatec_sample -v ON_ERROR_STOP=1 -q -f scripts/sample-db.sql
fi
