#!/usr/bin/env bash
# Builds CDView and runs every test on a clean checkout: installs the Debian packages it lacks, starts
# CUPS with the PDF printer (cups-pdf) as default, Xvfb, MariaDB and the SQL Server stand-in (serve.sh),
# runs the tests (xunit under Mono) and stops what it started.
set -euo pipefail
cd "$(dirname "$0")"
missing=""
for p in mono-complete xvfb cups cups-pdf poppler-utils mariadb-server; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi

pids=()
service mariadb status >/dev/null 2>&1 || stop_mariadb=1
stop() {
  kill "${pids[@]}" 2>/dev/null || true
  if [ -n "${stop_mariadb:-}" ]; then service mariadb stop >/dev/null || true; fi
}
trap stop EXIT

if ! lpstat -r 2>/dev/null | grep -q "scheduler is running"; then
  cupsd -f & pids+=($!)
  for i in $(seq 50); do lpstat -r 2>/dev/null | grep -q "scheduler is running" && break; sleep 0.2; done
fi
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -E -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
lpadmin -d PDF
Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 & pids+=($!)
export DISPLAY=:99

dotnet build tests/CDView.Tests.csproj --nologo -v q
./serve.sh & pids+=($!)
for i in $(seq 120); do (echo >/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.5; done

runner="$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
timeout 900 mono "$runner" tests/bin/Debug/net48/CDView.Tests.dll -parallel none | tee /tmp/cdview-tests.log
# The plain closing line: N passed, N failed.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/cdview-tests.log |
  awk '{ print $1 - $2 - $3 - $4 " passed, " $2 + $3 " failed, " $4 " skipped" }'
