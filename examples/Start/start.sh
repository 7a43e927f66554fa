#!/usr/bin/env bash
# The start: builds, starts the streaming service's replacement (stubs/Server) on its loopback address,
# runs the app on a fresh install the way Android would (examples/Start, pointed at the service by
# IXSAZO_API_BASE_URL), and stops the service when the app is idle.
# Usage: examples/Start/start.sh [--sign-in EMAIL PASSWORD] [LINK]
set -e
cd "$(dirname "$0")/../.."
address="http://127.0.0.1:5080"
dotnet build IxsaZo.sln -nologo -v q >/dev/null
rm -rf examples/Start/bin/Debug/net10.0/app-data
dotnet stubs/Server/bin/Debug/net10.0/IxsaZo.Server.dll "$address" >/dev/null &
server=$!
trap 'kill $server' EXIT
until curl -sf "$address/v1/ping" >/dev/null; do sleep 0.2; done
IXSAZO_API_BASE_URL="$address" dotnet examples/Start/bin/Debug/net10.0/Start.dll "$@"
