#!/usr/bin/env bash
# Builds the tests (and ../Ds.csproj), runs them with the xunit console under mono + Xvfb,
# then prints a plain "N passed, N failed" line. Exits non-zero on any failure.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Ds.Tests.csproj -c Release -nologo -v q -clp:ErrorsOnly
bash ../stubs/Products/make-data.sh
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log="$(mktemp)"; trap 'rm -f "$log"' EXIT
rc=0
xvfb-run -a mono "$runner" bin/Release/net48/Ds.Tests.dll -noshadow </dev/null 2>&1 | tee "$log" || rc=$?
sum="$(grep -Eo 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' "$log" | tail -n 1 || true)"
if [ -z "$sum" ]; then echo "no xunit summary found" >&2; exit $(( rc ? rc : 1 )); fi
read -r t e f s <<<"$(tr -dc '0-9 ' <<<"${sum//,/ }")"
echo "$((t - f - s)) passed, $((f + e)) failed, $s skipped"
[ "$rc" -eq 0 ] && [ $((f + e)) -eq 0 ]
