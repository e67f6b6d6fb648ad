#!/usr/bin/env bash
# Starts the site with its stand-ins (start.sh), then runs the tests against it.
set -euo pipefail
cd "$(dirname "$0")"
bash start.sh
dotnet test tests/WebScada.Tests/WebScada.Tests.csproj
