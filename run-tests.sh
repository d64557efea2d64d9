#!/usr/bin/env bash
# Installs what is missing (Mono, Xvfb, Firebird), builds, prepares the database and runs every test.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete xvfb xauth
fi
bash db/setup.sh
export MONO_IOMAP=all
dotnet build AccesoMelnonex.sln
xvfb-run -a dotnet test AccesoMelnonex.sln --no-build
