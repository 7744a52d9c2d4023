#!/usr/bin/env bash
# Builds the serial-line stand-in and runs every test with it loaded (the serial tests need it).
set -e
cd "$(dirname "$0")/.."
gcc -shared -fPIC -O2 -o stubs/nullmodem/libnullmodem.so stubs/nullmodem/nullmodem.c -ldl
export NULLMODEM_DIR=$(mktemp -d)
LD_PRELOAD=$PWD/stubs/nullmodem/libnullmodem.so dotnet test tests/Tests.csproj --blame-hang-timeout 5m "$@"
