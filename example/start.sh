#!/usr/bin/env bash
# Builds the control into example/bin and serves the example on http://127.0.0.1:8080/: nginx in
# front, fastcgi-mono-server4 behind it on 127.0.0.1:9071. Ctrl-C stops both.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ../src -o bin
fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:9071 &
nginx -p "$PWD/" -c nginx.conf -g "daemon off;" &
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
wait -n
