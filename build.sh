#!/usr/bin/env bash
# Builds the library, the Windows stand-in, the example and the tests, then runs the tests
# under Mono inside a virtual X display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build examples/Demo/Demo.csproj -nologo -v q
dotnet build tests/Skybound.VisualStyles.Tests.csproj -nologo -v q
runner=$(dotnet msbuild tests/Skybound.VisualStyles.Tests.csproj -nologo -t:ShowRunner | tail -n 1 | xargs)
log=$(mktemp)
xvfb-run -a -s "-screen 0 1024x768x24" mono "$runner" tests/bin/Debug/net48/Skybound.VisualStyles.Tests.dll -parallel none -noshadow | tee "$log"
read -r total errors failed skipped <<< "$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$log" | tr -dc '0-9 ')"
rm -f "$log"
echo
echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
