#!/usr/bin/env bash
# Starts the stand-in for SQL Server (TDS on 127.0.0.1, data in SQLite files).
# Usage: stubs/SqlServer/start.sh [PORT] [DATA_FOLDER]
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
exec dotnet run --project "$here" -- --port "${1:-1433}" --data "${2:-/tmp/mimerex-sql}"
