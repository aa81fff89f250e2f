#!/usr/bin/env bash
# Starts IssFlyoverGrowler with the stand-ins it needs here: the sample feeds in stubs/feeds served
# on 127.0.0.1:8741, the Growl host gol on 127.0.0.1:23053 (unless one runs already), and the update
# server stand-in on 127.0.0.1:8742, reached as the program's http_proxy. A user without a settings
# file gets stubs/sample-settings.xml. What this starts is stopped when the program ends.
# UPDATE_BUILD_DATE sets the build date that the update stand-in reports (default: the program's own).
set -e
here=$(cd "$(dirname "$0")" && pwd)
exe="$here/../src/bin/Debug/net48/IssFlyoverGrowler.exe"
dotnet build "$here/../src/IssFlyoverGrowler.csproj" -v q -nologo >/dev/null

pids=()
trap 'kill "${pids[@]}" 2>/dev/null' EXIT
python3 -m http.server 8741 --bind 127.0.0.1 --directory "$here" >/dev/null 2>&1 & pids+=($!)
python3 "$here/update_server.py" 8742 "ISS Flyover Growler" 1.0.0 "${UPDATE_BUILD_DATE:-20110730}" \
    "http://updates.example/download" >/dev/null 2>&1 & pids+=($!)
if ! pgrep -x gol >/dev/null; then gol >/dev/null 2>&1 & pids+=($!); fi

settings="${XDG_CONFIG_HOME:-$HOME/.config}/IssFlyoverGrowler/IssFlyoverGrowler.xml"
if [ ! -f "$settings" ]; then
    mkdir -p "$(dirname "$settings")"
    cp "$here/sample-settings.xml" "$settings"
fi
sleep 1
http_proxy=http://127.0.0.1:8742 no_proxy=127.0.0.1,localhost MONO_IOMAP=all mono "$exe"
