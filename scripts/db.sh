#!/usr/bin/env bash
# Creates the project's database on the local MariaDB (SQL Server stand-in) and loads Data/schema.sql into it.
# Usage: scripts/db.sh [database]   (default timetrack; the tests use timetrack_test)
# Connection string for the project: Data Source=127.0.0.1;Initial Catalog=<database>;User ID=timetrack;Password=timetrack
set -euo pipefail
cd "$(dirname "$0")/.."
db="${1:-timetrack}"

sql() { mariadb --protocol=socket -uroot "$@"; }

# The T-SQL names tables in any letter case (reasons/Reasons): MariaDB must fold table names.
running_ok() { [ "$(sql -N -e 'SELECT @@lower_case_table_names' 2>/dev/null)" = "1" ]; }

if ! running_ok; then
  if sql -e 'SELECT 1' >/dev/null 2>&1; then
    echo "db.sh: restarting MariaDB with lower_case_table_names=1"
    mariadb-admin --protocol=socket -uroot shutdown
    for _ in $(seq 1 60); do sql -e 'SELECT 1' >/dev/null 2>&1 || break; sleep 1; done
  fi
  mkdir -p /run/mysqld
  chown mysql:mysql /run/mysqld 2>/dev/null || true
  if [ ! -d /var/lib/mysql/mysql ]; then
    mariadb-install-db --user=mysql --lower-case-table-names=1 >/dev/null
  fi
  (setsid mariadbd-safe --user=mysql --lower-case-table-names=1 >/dev/null 2>&1 < /dev/null &)
  for _ in $(seq 1 60); do running_ok && break; sleep 1; done
  running_ok || { echo "db.sh: MariaDB did not start" >&2; exit 1; }
fi

sql <<SQL
CREATE USER IF NOT EXISTS 'timetrack'@'127.0.0.1' IDENTIFIED BY 'timetrack';
CREATE USER IF NOT EXISTS 'timetrack'@'localhost' IDENTIFIED BY 'timetrack';
GRANT ALL PRIVILEGES ON \`timetrack%\`.* TO 'timetrack'@'127.0.0.1';
GRANT ALL PRIVILEGES ON \`timetrack%\`.* TO 'timetrack'@'localhost';
FLUSH PRIVILEGES;
DROP DATABASE IF EXISTS \`$db\`;
CREATE DATABASE \`$db\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
SQL

sqlcmd=stubs/sqlcmd/bin/Debug/net48/sqlcmd.exe
if [ ! -f "$sqlcmd" ] || [ -n "$(find stubs/sqlcmd stubs/Microsoft.ApplicationBlocks.Data -name '*.cs' -newer "$sqlcmd")" ]; then
  dotnet build stubs/sqlcmd/sqlcmd.csproj -v q -nologo >/dev/null
fi
mono "$sqlcmd" -S 127.0.0.1 -d "$db" -U timetrack -P timetrack -i Data/schema.sql -b >/dev/null
echo "db.sh: database $db ready"
