#!/usr/bin/env bash
# Installs what the program needs, builds it and runs the tests.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libmono-system-windows-forms4.0-cil xvfb
fi
dotnet build stubs/SqlServer
dotnet build tests
bash stubs/SqlServer/start.sh
xvfb-run -a dotnet test tests --no-build
