#!/usr/bin/env bash
# Installs what is missing, builds the solution and runs every test.
set -euo pipefail
cd "$(dirname "$0")"

dotnet restore Program.sln
dotnet build Program.sln --no-restore
dotnet test Program.sln --no-build
