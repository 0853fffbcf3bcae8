#!/usr/bin/env bash
# Installs what is missing, builds the solution and runs every test, with the stand-in display
# device (stubs/EliteDevice) and the stand-in ElitePlus feed (stubs/ElitePlusFeed) up for the tests
# that reach them.
set -euo pipefail
cd "$(dirname "$0")"

dotnet restore Program.sln
dotnet build Program.sln --no-restore
bash stubs/EliteDevice/start.sh
(cd stubs/ElitePlusFeed/bin/Debug/net10.0 && exec dotnet ElitePlusFeed.dll > /dev/null) &
feed=$!
trap 'kill $feed 2>/dev/null; bash stubs/EliteDevice/stop.sh' EXIT
dotnet test Program.sln --no-build
