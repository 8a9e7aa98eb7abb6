#!/usr/bin/env bash
# STAND-IN for the USB signing token: makes a self-signed RSA certificate and imports it, with its
# private key, into mono's personal certificate store of the current user ("My"), where the
# program looks for the token's certificate. Running it again keeps the certificate it made.
set -euo pipefail
subject="Cong ty Nguoi Ban"
if [[ "$(certmgr -list -c My)" == *"CN=$subject"* ]]; then
    exit 0
fi
dir=$(mktemp -d)
trap 'rm -rf "$dir"' EXIT
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=$subject/O=EInvoiceTools stand-in CA" \
    -keyout "$dir/token.key" -out "$dir/token.crt" 2>/dev/null
openssl pkcs12 -export -in "$dir/token.crt" -inkey "$dir/token.key" -out "$dir/token.pfx" -passout pass:token \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
certmgr -importKey -c -p token My "$dir/token.pfx" >/dev/null
certmgr -add -c My "$dir/token.crt" >/dev/null
