#!/usr/bin/env bash
# Starts or stops Azurite, the local blob server of every run and test, on 127.0.0.1:10000 with the
# account velbetro. `source scripts/azurite.sh env` only sets the app's storage settings.
here=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
data=${AZURITE_DATA:-/tmp/velbetro-azurite}
# A key for this local emulator only (any base64 string serves).
key=dmVsYmV0cm8tbG9jYWwtYXp1cml0ZS1rZXk=
export VELBETRO_STORAGE_LOCATION=http://127.0.0.1:10000/velbetro/
export VELBETRO_STORAGE_KEY=$key

running() { (exec 3<>/dev/tcp/127.0.0.1/10000) 2>/dev/null; }

case "${1:-}" in
start)
	running && exit 0
	[ -x "$here/node_modules/.bin/azurite-blob" ] || (cd "$here" && npm ci --no-audit --no-fund >/dev/null)
	mkdir -p "$data"
	AZURITE_ACCOUNTS="velbetro:$key" nohup "$here/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 \
		--blobPort 10000 --location "$data" --skipApiVersionCheck --loose >"$data/azurite.log" 2>&1 &
	echo $! >"$data/pid"
	for _ in $(seq 100); do running && exit 0; sleep 0.2; done
	echo "azurite did not start; see $data/azurite.log" >&2; exit 1 ;;
stop)
	[ -f "$data/pid" ] && kill "$(cat "$data/pid")" 2>/dev/null; rm -f "$data/pid" ;;
env) ;;
*) echo "usage: scripts/azurite.sh start|stop, or source it with env" >&2; exit 2 ;;
esac
