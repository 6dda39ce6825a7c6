#!/usr/bin/env bash
# Installs what is missing (Debian packages), starts what the tests need, builds the solution and runs the tests.
set -euo pipefail
cd "$(dirname "$0")/.."

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v mariadbd >/dev/null || [ -x /usr/sbin/mariadbd ] || need+=(mariadb-server)
command -v nginx >/dev/null || [ -x /usr/sbin/nginx ] || need+=(nginx)
command -v fastcgi-mono-server4 >/dev/null || need+=(mono-fastcgi-server4)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${need[@]}"
fi

export MONO_IOMAP=all
dotnet build timetrack.sln
scripts/db.sh timetrack_test
dotnet test timetrack.sln --no-build "$@"
