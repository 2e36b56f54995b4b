#!/usr/bin/env bash
# Starts the SQL Server replacement: PostgreSQL 15 on 127.0.0.1:5432 with the login AppAdmin (password: the
# text of BaseDAL.sqlPassKey) and a fresh database cyrino loaded from db/*.sql in name order. A database
# master gets only db/00_compat.sql, for the code that switches its catalog to master. Run as root on
# Debian 12; it can run again at any time (the databases are dropped and re-created).
set -euo pipefail
export LC_ALL=C.UTF-8
root=$(cd "$(dirname "$0")/.." && pwd)
export PGPASSWORD='<SQL_PASSWORD>' PGOPTIONS='-c client_min_messages=warning'

if [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 postgresql-client-15
fi
pg_lsclusters -h | grep -q '^15 \+main ' || pg_createcluster 15 main -p 5432
pg_ctlcluster 15 main status > /dev/null || pg_ctlcluster 15 main start
for i in $(seq 1 30); do
    pg_isready -q -h 127.0.0.1 -p 5432 && break
    sleep 1
done

admin() { (cd / && runuser -u postgres -- psql -p 5432 -X -q -v ON_ERROR_STOP=1 "$@"); }
admin -c "DO \$\$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'AppAdmin') THEN CREATE ROLE \"AppAdmin\"; END IF; END \$\$;"
admin -c "ALTER ROLE \"AppAdmin\" LOGIN PASSWORD '$PGPASSWORD'"
for db in cyrino master; do
    admin -c "DROP DATABASE IF EXISTS $db WITH (FORCE)"
    admin -c "CREATE DATABASE $db OWNER \"AppAdmin\" ENCODING 'UTF8' TEMPLATE template0"
done

load() { psql -h 127.0.0.1 -p 5432 -U AppAdmin -d "$1" -X -q -v ON_ERROR_STOP=1 -f "$2"; }
load master "$root/db/00_compat.sql"
for f in "$root"/db/*.sql; do
    load cyrino "$f"
done
echo "PostgreSQL ready: cyrino on 127.0.0.1:5432 ($(ls "$root"/db/*.sql | wc -l) db files loaded)"
