#!/usr/bin/env bash
# Starts the demo: builds the add-in and the stand-ins, runs the web service's replacement on a free
# local port with a copy of the sample data, points the add-in at it with the add-in's own installer,
# then starts the stand-in Outlook on the sample mailbox (under xvfb-run when there is no display).
set -euo pipefail
cd "$(dirname "$0")/.."
for project in src/OutlookAddIn_VSTO.csproj stubs/OutlookHost/OutlookHost.csproj stubs/ApiServer/ApiServer.csproj stubs/InstallUtil/InstallUtil.csproj; do
    dotnet build "$project" -nologo -v q
done
data=$(mktemp -d)
cp stubs/ApiServer/sample-data/* "$data"
key=$(od -An -N12 -tx1 /dev/urandom | tr -d ' \n')
mono stubs/ApiServer/bin/Debug/net48/ApiServer.exe --port 0 --data "$data" --key "$key" > "$data/server.out" 2> "$data/server.log" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until grep -q '^listening on ' "$data/server.out"; do sleep 0.2; done
url=$(sed -n 's/^listening on //p' "$data/server.out")
echo "web service: $url (data in $data)"
# The installer's values are the ones to use: drop what an earlier run's settings dialog saved.
rm -rf "${XDG_DATA_HOME:-$HOME/.local/share}/OutlookHost"
addin=$PWD/src/bin/Debug/net48/OutlookAddIn_VSTO.dll
mono stubs/InstallUtil/bin/Debug/net48/InstallUtil.exe /DNSCYTEQUERYURL="$url" /DNSCYTEAPIKEY="$key" "$addin"
export MONO_BROWSER_ENGINE=webkit
host=(mono stubs/OutlookHost/bin/Debug/net48/OutlookHost.exe "$addin" "$PWD/stubs/OutlookHost/mailbox")
if [ -n "${DISPLAY:-}" ]; then "${host[@]}"; else xvfb-run -a "${host[@]}"; fi
