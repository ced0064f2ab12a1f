#!/usr/bin/env bash
# Starts MariaDB for LobbyCentral on 127.0.0.1 (data dir in the git-ignored .data/), then creates the
# database and its user and loads the schema. Idempotent: a running server and a loaded database are kept.
#   LC_DB_NAME   database name (default lobbycentral)
#   LC_DB_RESET  1 = drop the database and load the schema again
#   LC_DB_DATA   data dir (default .data/mariadb in the checkout)
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
port=3306
db=${LC_DB_NAME:-lobbycentral}
data=${LC_DB_DATA:-$root/.data/mariadb}
sock=/tmp/lobbycentral-mariadb-$port.sock  # short: a socket path may not pass ~100 characters
schema=$root/001_LobbyCentral/src/LobbyCentralLib/schema.sql
sql() { mariadb --protocol=socket -S "$sock" -uroot "$@"; }

if ! sql -e 'select 1' >/dev/null 2>&1; then
    if [ ! -d "$data/mysql" ]; then
        mkdir -p "$data"
        mariadb-install-db --datadir="$data" --user=root --auth-root-authentication-method=normal >/dev/null
    fi
    (mariadbd --datadir="$data" --user=root --bind-address=127.0.0.1 --port=$port --socket="$sock" \
        --lower-case-table-names=1 --log-error="$data/error.log" --pid-file="$data/mysqld.pid" >/dev/null 2>&1 &)
    for i in $(seq 1 60); do sql -e 'select 1' >/dev/null 2>&1 && break; sleep 0.5; done
    sql -e 'select 1' >/dev/null
fi

sql -e "CREATE USER IF NOT EXISTS 'lobbycentral'@'127.0.0.1' IDENTIFIED BY 'lobbycentral';
        CREATE USER IF NOT EXISTS 'lobbycentral'@'localhost' IDENTIFIED BY 'lobbycentral';"
if [ "${LC_DB_RESET:-0}" = 1 ]; then sql -e "DROP DATABASE IF EXISTS \`$db\`"; fi
if ! sql -e "use \`$db\`" 2>/dev/null; then
    sql -e "CREATE DATABASE \`$db\` CHARACTER SET utf8mb4"
    sql "$db" < "$schema"
fi
sql -e "GRANT ALL ON \`$db\`.* TO 'lobbycentral'@'127.0.0.1'; GRANT ALL ON \`$db\`.* TO 'lobbycentral'@'localhost';"
echo "MariaDB on 127.0.0.1:$port, database $db"
