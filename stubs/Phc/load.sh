#!/usr/bin/env bash
# Creates a database of an outside ERP's stand-in on the local MariaDB and loads its tables.
# Usage: stubs/Phc/load.sh [database] [schema]   (default timetrack_phc stubs/Phc/schema.sql; MariaDB started by scripts/db.sh)
set -euo pipefail
cd "$(dirname "$0")/../.."
db="${1:-timetrack_phc}"
schema="${2:-stubs/Phc/schema.sql}"
mariadb --protocol=socket -uroot -e "DROP DATABASE IF EXISTS \`$db\`; CREATE DATABASE \`$db\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;"
sqlcmd=stubs/sqlcmd/bin/Debug/net48/sqlcmd.exe
[ -f "$sqlcmd" ] || dotnet build stubs/sqlcmd/sqlcmd.csproj -v q -nologo >/dev/null
mono "$sqlcmd" -S 127.0.0.1 -d "$db" -U timetrack -P timetrack -i "$schema" -b >/dev/null
echo "load.sh: database $db ready"
