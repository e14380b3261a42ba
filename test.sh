#!/bin/sh
# Builds every project (the tests reference the others), then runs the tests under Mono, one at a
# time: they share the SharePoint stand-in's one site.
set -e
cd "$(dirname "$0")"
dotnet build tests
mono "$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -parallel none
