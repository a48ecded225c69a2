#!/usr/bin/env bash
# Starts the stub web API server (stubs/api) and the web start (web/) on 127.0.0.1.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BELVIRIA.slnx
(cd stubs/api && exec dotnet run --no-build) &
(cd web && exec dotnet run --no-build) &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
echo "Open http://127.0.0.1:5080"
wait
