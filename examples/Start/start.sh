#!/usr/bin/env bash
# The start: builds, starts the streaming service's replacement (stubs/Server) with TLS on its
# loopback address, runs the app on a fresh install the way Android would (examples/Start, pointed at
# the service by IXSAZO_API_BASE_URL, trusting the certificate the service made and no other), and
# stops the service when the app is idle.
# Usage: examples/Start/start.sh [--sign-in EMAIL PASSWORD] [LINK]
set -e
cd "$(dirname "$0")/../.."
address="https://127.0.0.1:5080"
trusted="$(mktemp -d)"
certificate="$trusted/loopback.pem"
dotnet build IxsaZo.sln -nologo -v q >/dev/null
rm -rf examples/Start/bin/Debug/net10.0/app-data
dotnet stubs/Server/bin/Debug/net10.0/IxsaZo.Server.dll "$address" "$certificate" >/dev/null &
server=$!
trap 'kill $server; rm -rf "$trusted"' EXIT
until [ -s "$certificate" ] && curl -sf --cacert "$certificate" "$address/v1/ping" >/dev/null; do sleep 0.2; done
SSL_CERT_FILE="$certificate" SSL_CERT_DIR="$trusted" IXSAZO_API_BASE_URL="$address" dotnet examples/Start/bin/Debug/net10.0/Start.dll "$@"
