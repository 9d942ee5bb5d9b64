#!/usr/bin/env bash
# Starts the server stand-in on a free port, writes the managed configuration that points the
# app's default account at it (user operator), and starts the app through the launcher
# (with --boot, boots it as Android does at a phone's start).
# The app's folders and the server's log go to $ELVATO_HOME (a new temporary folder by default).
set -euo pipefail
cd "$(dirname "$0")/../.."
dotnet build stubs/Server/Server.csproj -v q -nologo
dotnet build stubs/Launcher/Launcher.csproj -v q -nologo
export ELVATO_HOME=${ELVATO_HOME:-$(mktemp -d)}
log=$ELVATO_HOME/server.log
dotnet stubs/Server/bin/Debug/net10.0/Server.dll 0 > "$log" &
server=$!
trap 'kill $server' EXIT
until grep -q "listening on" "$log"; do sleep 0.2; done
port=$(sed -n 's|.*listening on https://127.0.0.1:\([0-9]*\).*|\1|p' "$log")
settings=$ELVATO_HOME/settings.json
cat > "$settings" <<JSON
{"Accounts": {"Default": {"DefaultAccountAlias": "Plant", "DefaultAccountHost": "127.0.0.1", "DefaultAccountPort": "$port",
  "DefaultAccountUser": "operator", "DefaultAccountPass": "operator", "DefaultAccountIgnoreCertificateErrors": true}}}
JSON
echo "Server stand-in on port $port; app data in $ELVATO_HOME"
# On Android the app's "personal" folder is its files folder; .NET takes it from HOME.
mkdir -p "$ELVATO_HOME/files"
HOME="$ELVATO_HOME/files" dotnet stubs/Launcher/bin/Debug/net10.0/Launcher.dll "$@" "$settings"
