#!/usr/bin/env bash
# Builds the web part, the SharePoint stand-in and the tests, and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v mcs >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel
fi
dotnet build tests -c Release
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
status=0
mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Release/net48/Tests.dll \
  -xml tests/bin/results.xml || status=$?
# The closing line in the plain form: "N passed, N failed".
sed -n 's/.*<assembly .* passed="\([0-9]*\)" failed="\([0-9]*\)".*/\1 passed, \2 failed/p' tests/bin/results.xml
exit $status
