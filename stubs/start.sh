#!/usr/bin/env bash
# Starts the app on this machine through the stand-ins: in the run/ folder, the printer pty and the
# bank bridge's folder, then the console host; type a button's text (列印, 結帳, 暫存, 變大, 變小, 離開).
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "$top/run"
cd "$top/run"
"$top/stubs/printer.sh" &
printer=$!
trap 'kill $printer' EXIT
"$top/stubs/ctbc.sh"
dotnet run --project "$top/stubs/Host"
