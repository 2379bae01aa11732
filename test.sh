#!/usr/bin/env bash
# Builds everything and runs every test assembly under Mono with the xUnit console runner.
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o stubs/WinRing0/libWinRing0x64.so stubs/WinRing0/winring0.c
dotnet build ELeetX.sln -nologo -v q
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
shopt -s nullglob
assemblies=(tests/*/bin/Debug/net48/*.Tests.{dll,exe})
[ ${#assemblies[@]} -eq 0 ] && { echo "no test assembly"; exit 0; }
# The module keeps its profiles and settings in the user's data folder: a fresh one for the tests.
export XDG_CONFIG_HOME=$(mktemp -d)
MONO_IOMAP=all mono "$runner" "${assemblies[@]}" -noappdomain
