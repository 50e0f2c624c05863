#!/usr/bin/env bash
# Stand-in run of the game: starts the server stand-in (web service and game server on 127.0.0.1) in the
# background, waits until it listens, runs the Player stand-in with this script's arguments, then stops the server.
# SERVER_ARGS passes options to the server, e.g. SERVER_ARGS='--fail config/*=503x1' bash stubs/play.sh
set -uo pipefail
cd "$(dirname "$0")/.."

dotnet build stubs/Server -nologo -v quiet || exit 1
log=$(mktemp)
dotnet stubs/Server/bin/Debug/net10.0/Server.dll ${SERVER_ARGS:-} > >(sed -u 's/^/[server] /' | tee "$log") 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; wait $server 2>/dev/null; rm -f "$log"' EXIT

for _ in $(seq 1 100); do
    grep -q 'listening' "$log" && break
    kill -0 $server 2>/dev/null || { echo "server stand-in did not start" >&2; exit 1; }
    sleep 0.1
done
grep -q 'listening' "$log" || { echo "server stand-in is not listening" >&2; exit 1; }

dotnet run --project stubs/Player -- "$@"
