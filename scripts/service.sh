#!/usr/bin/env bash
# Builds the service (005_timetrack) and runs it in the foreground under mono-service; Ctrl+C stops it.
# Usage: scripts/service.sh [--db]   --db first makes the database timetrack from 004_Data/schema.sql (dropping the one there).
# Log: 005_timetrack/bin/Debug/net48/logs/timetrack.log (and the console). Clocks: files in 005_timetrack/bin/Debug/net48/Devices.
set -euo pipefail
cd "$(dirname "$0")/.."
if [ "${1:-}" = "--db" ]; then
  scripts/db.sh timetrack
fi
dotnet build 005_timetrack/timetrack.csproj -v q -nologo
bindir="$PWD/005_timetrack/bin/Debug/net48"
mkdir -p "$bindir/Devices"
# The code names its files with "\" (Windows paths): MONO_IOMAP maps them.
export MONO_IOMAP=all
exec mono-service -d:"$bindir" -l:"$bindir/timetrack.lock" --no-daemon "$bindir/timetrack.exe"
