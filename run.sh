#!/usr/bin/env bash
# Starts the server stand-in on 127.0.0.1:5080 in the background (unless one already listens there), then Alrerel on the
# phone stand-in, which reads commands from standard input. The server's own lines (e.g. verification codes) go to stderr.
set -euo pipefail
cd "$(dirname "$0")"
port=5080
export ALREREL_SERVER="http://127.0.0.1:$port"
dotnet build stubs/Server/Server.csproj --nologo -v q >/dev/null
dotnet build stubs/Device/Device.csproj --nologo -v q >/dev/null
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }
if ! listening; then
    dotnet stubs/Server/bin/Debug/net10.0/Alrerel.Server.dll --port "$port" >&2 &
    server=$!
    trap 'kill "$server" 2>/dev/null; wait "$server" 2>/dev/null || true' EXIT
    for _ in $(seq 100); do listening && break; sleep 0.2; done
fi
dotnet stubs/Device/bin/Debug/net10.0/Alrerel.Device.dll
