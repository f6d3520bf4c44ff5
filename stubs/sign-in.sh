#!/usr/bin/env bash
# Stand-in for the DingTalk sign-in service: prints a bearer token for the user name NAME, valid
# for an hour and signed (HS256) with the key in src/appsettings.json. Usage: stubs/sign-in.sh NAME
set -euo pipefail
key=$(jq -r .Jwt.Key "$(dirname "$0")/../src/appsettings.json")
base64url() { openssl base64 -A | tr '+/' '-_' | tr -d '='; }
header=$(printf '{"alg":"HS256","typ":"JWT"}' | base64url)
payload=$(jq -cjn --arg name "$1" --argjson exp "$(($(date +%s) + 3600))" '{name: $name, exp: $exp}' | base64url)
signature=$(printf '%s.%s' "$header" "$payload" | openssl dgst -sha256 -hmac "$key" -binary | base64url)
echo "$header.$payload.$signature"
