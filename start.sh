#!/usr/bin/env bash
# Starts the Ds launcher under Mono: builds it, puts its shipped UI resources (res/Common8) into the
# Common8 folder the program reads (Mono: /usr/share/<Company>/Common8), then runs bin/Release/net48/Ds.exe.
# Arguments are passed on (Run X, Setup X, Upgrade X). On a machine without a display: xvfb-run -a bash start.sh
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Ds.csproj -c Release -nologo -v q
common8=/usr/share/BelsaVo/Common8
mkdir -p "$common8"
cp res/Common8/* "$common8/"
exec mono bin/Release/net48/Ds.exe "$@"
