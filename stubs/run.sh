#!/usr/bin/env bash
# Starts the program with a request URL against the stand-ins of stubs/: builds when needed, puts
# the stand-in token's certificate in the user's store, serves a fresh copy of stubs/data on the
# port of src/App.config with the login key "demo-key", and stops the server when the program ends.
# Usage: bash stubs/run.sh "einvoicetools:demo-key?csrfToken=…&clientId=…&actionType=…&idValue=…" [URL …]
# Several URLs run one after another against the same server.
set -euo pipefail
cd "$(dirname "$0")/.."
program=src/bin/Debug/net48/EInvoiceTools.exe
server=stubs/server/bin/Debug/net48/StubServer.exe
[ -f "$program" ] || dotnet build src -nologo -v q
[ -f "$server" ] || dotnet build stubs/server -nologo -v q
bash stubs/token.sh

data=$(mktemp -d)
cp stubs/data/* "$data"
mono "$server" 8088 demo-key "$data" &
server_pid=$!
trap "kill $server_pid" EXIT
until (echo > /dev/tcp/127.0.0.1/8088) 2>/dev/null; do sleep 0.2; done

for url in "${@:-}"; do
    if [ -z "${DISPLAY:-}" ]; then
        xvfb-run -a mono "$program" "$url"
    else
        mono "$program" "$url"
    fi
done
echo "The server's documents: $data"
