#!/usr/bin/env bash
# Builds the library, the stand-in of stubs/, the tests and the example, then runs the tests under Xvfb with Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Sollaza.Controls.slnx
packages=$(dotnet nuget locals global-packages --list | sed "s/^global-packages: //")
xvfb-run -a mono "${packages%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Sollaza.Controls.Tests.dll -noshadow -parallel none
