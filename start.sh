#!/usr/bin/env bash
# Builds, starts the backend stand-in on the demo data (port 8090), then the statistics screen
# against it as owner "demo"; the arguments go to the screen (type=N show=… room=… start=… end=… back).
cd "$(dirname "$0")" || exit 1
dotnet build -v q -nologo stubs/backend >/dev/null && dotnet build -v q -nologo start >/dev/null || exit 1
mono stubs/backend/bin/Debug/net48/backend.exe 8090 stubs/backend/demo.sql >/dev/null & backend=$!
until (: </dev/tcp/127.0.0.1/8090) 2>/dev/null; do sleep 0.2; done
MONO_IOMAP=all mono start/bin/Debug/net48/start.exe url=http://127.0.0.1:8090/ owner=demo "$@"
kill $backend
