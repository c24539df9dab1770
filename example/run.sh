#!/usr/bin/env bash
# Starts the stand-in cloud server on 127.0.0.1 with the sample data, points the plug-ins at it,
# runs the example host for the sample timelines and applications, and stops the server.
set -euo pipefail
cd "$(dirname "$0")/.."
work=$(mktemp -d)
trap 'kill $server 2>/dev/null || true; rm -rf "$work"' EXIT
dotnet build stubs/CloudServer -v q -nologo >/dev/null
dotnet build example -v q -nologo >/dev/null
dotnet stubs/CloudServer/bin/Debug/net10.0/CloudServer.dll example/data/cloud.json "$work/cert.pem" >"$work/server.log" 2>&1 &
server=$!
until grep -qs "Listening on" "$work/server.log"; do
  kill -0 $server 2>/dev/null || { cat "$work/server.log"; exit 1; }
  sleep 0.2
done
url=$(sed -n 's/^Listening on //p' "$work/server.log")
export SSL_CERT_FILE="$work/cert.pem"
export OFFICE365_GRAPH_URL="$url/graph"
export OFFICE365_EWS_URL="$url/ews/Exchange.asmx"
export GOOGLE_CALENDAR_URL="$url/google/calendar/v3"
dotnet example/bin/Debug/net10.0-windows/Example.dll --timelines example/data/timelines.json --date 2026-12-14 \
  --applications example/data/applications.json "$@"
