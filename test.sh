#!/usr/bin/env bash
# Builds the program, the tests and (off Windows) the stand-ins in stubs/, then runs the tests
# under Mono, on Xvfb when there is no display.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
cd "$here"
dotnet build -nologo -v q tests/MiveZa.Tests.csproj
dotnet build -nologo -v q stubs/MonoHost/MonoHost.csproj
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export PATH="$PATH:$here/stubs"
display=(); [ -n "${DISPLAY:-}" ] || display=(xvfb-run -a -s "-screen 0 1600x1000x24")
"${display[@]}" mono stubs/MonoHost/bin/Debug/net48/MonoHost.exe "$runner" tests/bin/Debug/net48/MiveZa.Tests.dll -noappdomain "$@"
