#!/usr/bin/env bash
# Installs what a clean checkout lacks (Mono, to run the net48 tests), builds every project and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null 2>&1; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null
fi
export MONO_IOMAP=all
dotnet build Daltetia.sln -v q -nologo
# The native device link's stand-in, beside the programs and the tests that load it.
for out in tests/Daltetia.Tests/bin/Debug/net48 054_DaltetiaHost/bin/Debug/net48; do
  mkdir -p "$out" && bash stubs/AlmevioNative/build.sh "$PWD/$out"
done
dotnet test tests/Daltetia.Tests/Daltetia.Tests.csproj --no-build -nologo
