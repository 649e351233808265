#!/usr/bin/env bash
# Starts the MariaDB server that stands in for the product's database server, and loads the schema
# (db/*.sql, in name order) from scratch into one database per system name.
# Settings (environment): IXTEREN_DB_HOST (127.0.0.1), IXTEREN_DB_PORT (3306),
# IXTEREN_DB_USER (acesso), IXTEREN_DB_PASSWORD (acesso), IXTEREN_DB_DATADIR (/var/lib/mysql),
# IXTEREN_DB_SOCKET (/run/mysqld/mysqld.sock).
# Usage: db/server.sh [database ...]   (default: the four system databases)
set -euo pipefail
cd "$(dirname "$0")"
HOST="${IXTEREN_DB_HOST:-127.0.0.1}"
PORT="${IXTEREN_DB_PORT:-3306}"
USER_="${IXTEREN_DB_USER:-acesso}"
PASS="${IXTEREN_DB_PASSWORD:-acesso}"
DATADIR="${IXTEREN_DB_DATADIR:-/var/lib/mysql}"
SOCK="${IXTEREN_DB_SOCKET:-/run/mysqld/mysqld.sock}"

if ! command -v mariadbd >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server mariadb-client >/dev/null
fi

mkdir -p "$(dirname "$SOCK")"
if ! mariadb-admin --socket="$SOCK" ping >/dev/null 2>&1; then
    if [ ! -d "$DATADIR/mysql" ]; then
        mariadb-install-db --user=root --datadir="$DATADIR" >/dev/null
    fi
    nohup mariadbd --user=root --datadir="$DATADIR" --bind-address="$HOST" --port="$PORT" \
        --socket="$SOCK" --log-bin-trust-function-creators=1 >"$DATADIR.log" 2>&1 &
    for _ in $(seq 1 60); do
        mariadb-admin --socket="$SOCK" ping >/dev/null 2>&1 && break
        sleep 1
    done
fi

mariadb --socket="$SOCK" -e "CREATE USER IF NOT EXISTS '$USER_'@'127.0.0.1' IDENTIFIED BY '$PASS';
    CREATE USER IF NOT EXISTS '$USER_'@'localhost' IDENTIFIED BY '$PASS';
    GRANT ALL PRIVILEGES ON *.* TO '$USER_'@'127.0.0.1'; GRANT ALL PRIVILEGES ON *.* TO '$USER_'@'localhost';"

DBS=("$@")
[ ${#DBS[@]} -eq 0 ] && DBS=(BPOACESSO BPOACECONSIG BPOACECARTAO BPOACEVEIC)
for db in "${DBS[@]}"; do
    mariadb --socket="$SOCK" -e "DROP DATABASE IF EXISTS \`$db\`; CREATE DATABASE \`$db\` CHARACTER SET utf8mb4;"
    for f in $(ls *.sql 2>/dev/null | sort); do
        mariadb --socket="$SOCK" "$db" < "$f"
    done
done
echo "MariaDB ready on $HOST:$PORT (${DBS[*]})"
