#!/usr/bin/env bash
# Builds the three programs and the stand-ins into build/, seeds Mono's registry, puts the tests'
# own certificate in the user's store, runs the tests and ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build Security.slnx -nologo -v q || exit 1
mono build/RegistrySeed.exe
if ! certmgr -list -c My 2>/dev/null | grep -q "CN=Security Test Signer"; then
  dir=$(mktemp -d)
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Security Test Signer/O=Security Test/C=ES" \
    -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
  openssl pkcs12 -export -in "$dir/cert.pem" -inkey "$dir/key.pem" -out "$dir/test.p12" -passout pass:test \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
  certmgr -importKey -c -p test My "$dir/test.p12" >/dev/null
  certmgr -add -c -p test My "$dir/test.p12" >/dev/null
  rm -rf "$dir"
fi
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/bin/Tests.dll 2>&1 | tee /tmp/xunit.out
summary=$(grep -E "Total: [0-9]+" /tmp/xunit.out | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
if [ -z "$summary" ]; then total=0; failed=1; errors=0; skipped=0; fi
echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed"
[ "$((failed + errors))" -eq 0 ] && [ "$total" -gt 0 ]
