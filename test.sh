#!/bin/bash
# Builds everything and runs the tests under Mono with a virtual display.
set -e
cd "$(dirname "$0")"
dotnet build tests/ResultView.Tests/ResultView.Tests.csproj -c Release -nologo -v q
runner=$(find ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48 -name xunit.console.exe | head -1)
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/ResultView.Tests/bin/Release/net48/ResultView.Tests.dll -parallel none -noappdomain
