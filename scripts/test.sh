#!/usr/bin/env bash
# The README's test command: starts Azurite when it isn't running, runs every test, stops what it started.
set -uo pipefail
cd "$(dirname "$0")/.."
source scripts/azurite.sh env
started=
if ! (exec 3<>/dev/tcp/127.0.0.1/10000) 2>/dev/null; then
	scripts/azurite.sh start || exit 1
	started=1
fi
dotnet test VelbeTro.sln "$@"
rc=$?
[ -n "$started" ] && scripts/azurite.sh stop
exit $rc
