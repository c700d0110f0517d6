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
# -noreset: Mono opens and closes one display connection before WinForms opens its own; a server
# that resets when that first client leaves can drop the next connection.
xvfb-run -a -s -noreset dotnet test tests --no-build
