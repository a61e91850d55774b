#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, starts the SQL Server stand-in on a fresh data
# folder, and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
PORT="${SQLSERVER_PORT:-1433}"

dotnet build stubs/SqlServer/SqlServer.csproj -c Release -v q -nologo
dotnet build stubs/EFatura/EFatura.csproj -c Release -v q -nologo
dotnet build tests/App.Tests/App.Tests.csproj -v q -nologo

DATA="$(mktemp -d)"
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll --port "$PORT" --dir "$DATA" > "$DATA/server.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true; rm -rf "$DATA"' EXIT
for i in $(seq 1 100); do
  (echo > "/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break
  sleep 0.1
done

RUNNER="$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472)/xunit.console.exe"
cd tests/App.Tests/bin/Debug
# The runner runs from beside the tests: the program reads connectionstring.txt beside the exe.
cp "$(dirname "$RUNNER")"/xunit.* .
RUNNER=xunit.console.exe
set +e
XVFB=""; [ -z "${DISPLAY:-}" ] && XVFB="xvfb-run -a"
# The native stand-ins are built beside App.exe; the serial stand-in (a socat pseudo-terminal) needs
# libptyserial.so preloaded (README, Stand-ins). The tests run in the Turkish culture the program is
# written for, with local settings (Mono's registry under HOME) of their own.
APPBIN="$(cd ../../../../src/bin/Debug && pwd)"
HOME="$DATA" LANG=tr_TR.UTF-8 LD_LIBRARY_PATH="$APPBIN" LD_PRELOAD="$APPBIN/libptyserial.so" MONO_IOMAP=all SQLSERVER_PORT="$PORT" $XVFB mono "$RUNNER" App.Tests.dll -noshadow -parallel none | tee "$DATA/tests.log"
STATUS=${PIPESTATUS[0]}
set -e
SUMMARY=$(grep -oE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" "$DATA/tests.log" | tail -1)
read -r TOTAL ERRORS FAILED SKIPPED <<< "$(echo "$SUMMARY" | grep -oE "[0-9]+" | tr '\n' ' ')"
echo "tests: $((TOTAL - ERRORS - FAILED - SKIPPED)) passed, $((FAILED + ERRORS)) failed"
exit "$STATUS"
