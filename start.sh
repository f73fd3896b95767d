#!/usr/bin/env bash
# Starts the program as its users see it: the web service's stand-in on 127.0.0.1, then the host
# browser's stand-in with the toolbar in it, on the display in $DISPLAY. Closing the window stops both.
#   bash start.sh [FAVORITES_FOLDER]
set -u
cd "$(dirname "$0")"
dotnet build RenbeLio.slnx -nologo -v q || exit 1
port=${TOOLBAR_SERVICE_PORT:-5080}
dotnet stubs/ToolbarService/bin/Debug/net10.0/ToolbarService.dll --urls "http://127.0.0.1:$port" > /dev/null &
service=$!
trap 'kill $service' EXIT
for i in $(seq 100); do (echo > "/dev/tcp/127.0.0.1/$port") 2> /dev/null && break; sleep 0.2; done
mono stubs/ToolbarHost/bin/Debug/net48/ToolbarHost.exe "http://127.0.0.1:$port/Toolbar.asmx" "$@"
