#!/usr/bin/env bash
# Builds the service (timetrack) and runs it in the foreground under mono-service; Ctrl+C stops it.
# Usage: scripts/service.sh [--db]   --db first makes the database timetrack from Data/schema.sql (dropping the one there).
# Log: timetrack/bin/Debug/net48/logs/timetrack.log (and the console). Clocks: files in timetrack/bin/Debug/net48/Devices.
set -euo pipefail
cd "$(dirname "$0")/.."
if [ "${1:-}" = "--db" ]; then
  scripts/db.sh timetrack
fi
dotnet build timetrack/timetrack.csproj -v q -nologo
bindir="$PWD/timetrack/bin/Debug/net48"
mkdir -p "$bindir/Devices"
# The code names its files with "\" (Windows paths): MONO_IOMAP maps them.
export MONO_IOMAP=all
exec mono-service -d:"$bindir" -l:"$bindir/timetrack.lock" --no-daemon "$bindir/timetrack.exe"
