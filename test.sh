#!/usr/bin/env bash
# Installs what is missing (Debian packages), builds every part and runs the tests under Mono and Xvfb.
set -u -o pipefail
cd "$(dirname "$0")"
need=""
for p in mono-devel libgdiplus xvfb xauth; do dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"; done
if [ -n "$need" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null || exit 1
fi
export MONO_IOMAP=all
dotnet build AssayDesign.slnx -nologo -v q || exit 1
log=$(mktemp)
run() {
  xvfb-run -a dotnet test tests/Tests.csproj --no-build -nologo --blame-hang-timeout 5min --blame-hang-dump-type none 2>&1 | tee "$log"
}
run
rc=$?
# Mono's libgdiplus/cairo at times crashes or hangs the test host natively (no test fails); run once more.
if grep -qi "test run was aborted" "$log"; then
  echo "The test host was aborted; running the tests once more."
  run
  rc=$?
fi
passed=$(grep -oE 'Passed: +[0-9]+' "$log" | grep -oE '[0-9]+' | tail -1)
failed=$(grep -oE 'Failed: +[0-9]+' "$log" | grep -oE '[0-9]+' | tail -1)
echo "${passed:-0} passed, ${failed:-0} failed"
exit $rc
