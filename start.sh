#!/usr/bin/env bash
# Starts the program built by build.sh: with a zip path it runs in console mode, without one it
# opens the window. The SQL Server stand-in is started first; Mono's file-backed event log stands
# in for the Windows event logs.
here=$(cd "$(dirname "$0")" && pwd)
export MONO_EVENTLOG_TYPE=${MONO_EVENTLOG_TYPE:-local:$HOME/.eventlog}
mkdir -p "${MONO_EVENTLOG_TYPE#local:}/Application"
# The default output file is on the desktop, which Windows always has.
mkdir -p "$HOME/Desktop"
bash "$here/stubs/SqlServer/start.sh"
exec mono "$here/src/bin/Debug/net48/ValteMex.Diagnostics.exe" "$@"
