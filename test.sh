#!/bin/bash
# Installs what is missing, builds the library and its tests, and runs them under Xvfb and Mono.
set -eo pipefail
cd "$(dirname "$0")"
PACKAGES="mono-devel libmono-system-windows-forms4.0-cil xvfb xauth"
if ! dpkg -s $PACKAGES >/dev/null 2>&1; then
	apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $PACKAGES
fi
dotnet build tests/Tests.csproj -c Release -nologo -v q
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
	tests/bin/Release/net48/Tests.dll -parallel none | tee /tmp/calibration-tests.log
grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*' /tmp/calibration-tests.log | awk -F'[:,] *' '{ print $2 - $4 - $6 " passed, " $4 + $6 " failed" }'
