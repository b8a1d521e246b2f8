#!/usr/bin/env bash
# Builds and starts MiveZa here: Mono with the stand-ins in stubs/, on the current display or,
# without one, on Xvfb. Arguments go to the program (e.g. --shot <folder>).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
dotnet build -nologo -v q "$here/src/MiveZa.csproj"
dotnet build -nologo -v q "$here/stubs/MonoHost/MonoHost.csproj"
export PATH="$PATH:$here/stubs"
display=(); [ -n "${DISPLAY:-}" ] || display=(xvfb-run -a -s "-screen 0 1600x1000x24")
exec "${display[@]}" mono "$here/stubs/MonoHost/bin/Debug/net48/MonoHost.exe" "$here/src/bin/Debug/net48/MiveZa.exe" "$@"
