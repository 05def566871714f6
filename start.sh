#!/usr/bin/env bash
# Starts the Ds launcher under Mono with the stand-in of the product's servers (stubs/DsServer) on this machine:
# builds both, points the launcher's one server-host setting (DzMainUrl in Ds.exe.config) at this machine,
# starts the stand-in on 127.0.0.1, puts the shipped UI resources (res/Common8) into the Common8 folder the
# program reads (under Mono: /usr/share/BelsaVo/Common8), then runs Ds.exe with the given arguments
# (none, or Run X / Setup X / Upgrade X). NOSERVER=1 runs the launcher without the stand-in and with the code's own
# host names (no DzMainUrl); DSDATA=<folder> gives the stand-in another data folder (e.g. one with an update package).
# On a machine without a display: xvfb-run -a bash start.sh
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/Products/make-data.sh "${DSDATA:-stubs/DsServer/data}"
dotnet build stubs/DsServer/DsServer.csproj -c Release -nologo -v q -clp:ErrorsOnly
srv=stubs/DsServer/bin/Release/net48/DsServer.exe
common8=/usr/share/BelsaVo/Common8
mkdir -p "$common8"
cp res/Common8/* "$common8/"
if [ -n "${NOSERVER:-}" ]; then
  sed -i '/key="DzMainUrl"/d' bin/Release/net48/Ds.exe.config # the code's own host names
else
  mono "$srv" --set-client-config bin/Release/net48/Ds.exe.config
  mono "$srv" "${DSDATA:-stubs/DsServer/data}" & srv_pid=$!
  trap 'kill $srv_pid 2>/dev/null || true' EXIT
  for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/64432) 2>/dev/null && break; sleep 0.2; done
fi
mono bin/Release/net48/Ds.exe "$@"
