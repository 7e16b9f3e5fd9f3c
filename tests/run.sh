#!/usr/bin/env bash
# Builds the program and its tests, runs them under Xvfb with Mono, and ends with "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
bash stubs/printer.sh >/dev/null || exit 1 # the print test needs the stand-in printer
dotnet build tests -c Release -v q -nologo || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a -s "-screen 0 1600x1000x24" mono "$runner" tests/bin/Release/net48/ShajraWirasat.Tests.dll -parallel none -noshadow "$@" | tee /tmp/xunit.log
rc=${PIPESTATUS[0]}
awk -F'[:,] *' '/Total:/ { printf "%d passed, %d failed\n", $2 - $4 - $6 - $8, $4 + $6 }' /tmp/xunit.log
exit $rc
