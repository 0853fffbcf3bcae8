#!/usr/bin/env bash
# Installs what is missing, builds the solution and runs every test, with the stand-in display
# device (stubs/EliteDevice) up for the tests that reach a display.
set -euo pipefail
cd "$(dirname "$0")"

dotnet restore Program.sln
dotnet build Program.sln --no-restore
bash stubs/EliteDevice/start.sh
trap 'bash stubs/EliteDevice/stop.sh' EXIT
dotnet test Program.sln --no-build
