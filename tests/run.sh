#!/usr/bin/env bash
# Builds everything and runs the tests on a new controller (drives.sh --clean). A test that fails is run once
# more on its own: a run can lose a race with Mono's libgdiplus or with the simulated kernel's timing.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build Calleno.sln && stubs/drives.sh --clean || exit 1
# As the README's starts: programs that the tests' programs start by device path or by name find their DLLs and \Windows.
export MONO_PATH="$PWD/bin" LD_LIBRARY_PATH="$PWD/bin" PATH="/Windows:$PATH"
log=$(mktemp)
MONO_IOMAP=all xvfb-run -a dotnet test Calleno.sln --no-build 2>&1 | tee "$log"
[ "${PIPESTATUS[0]}" = 0 ] && exit 0
failed=$(grep -oP '^\s+Failed \K[A-Za-z0-9_.+]+' "$log" | sort -u | sed 's/^/FullyQualifiedName=/' | paste -sd'|')
[ -n "$failed" ] || exit 1
echo "Running the failed tests once more: $failed"
MONO_IOMAP=all xvfb-run -a dotnet test tests/Tests.csproj --no-build --filter "$failed"
