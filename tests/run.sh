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
# Each test that starts the client runs in a process of its own, as the client does.
runs=("-class Tests.ListenerTests -class Tests.InstallerTests")
for class in ClientTests SigningTests; do
  for method in $(grep -oP 'public void \K\w+(?=\(\))' tests/$class.cs); do runs+=("-method Tests.$class.$method"); done
done
: > /tmp/xunit.out
passed=0; failed=0
for run in "${runs[@]}"; do
  out=$(timeout 300 xvfb-run -a -s "-screen 0 1280x1024x24" mono --debug "$runner" tests/bin/Tests.dll $run 2>&1)
  echo "$out" | tee -a /tmp/xunit.out
  summary=$(echo "$out" | grep -oE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" | tr -dc '0-9 ' )
  if [ -z "$summary" ]; then failed=$((failed + 1)); echo "no result from: $run"; continue; fi
  read -r total errors fails skipped <<< "$summary"
  passed=$((passed + total - errors - fails - skipped)); failed=$((failed + errors + fails))
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]
