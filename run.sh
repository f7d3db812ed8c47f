#!/usr/bin/env bash
# Builds renrabex and dbbase and runs them with the stand-ins of stubs/ (see README.md):
#   bash run.sh start [args]   starts renrabex.exe [args] from its folder
#   bash run.sh test           runs all tests
#   bash run.sh example        runs the dbbase example
set -e
root=$(cd "$(dirname "$0")" && pwd)
mode=${1:-start}
shift || true
case "$mode" in
  test) project=tests/tests.csproj; bin=tests/bin/Debug/net48; data=$(mktemp -d) ;;
  example) project=dbbase/example/example.csproj; bin=dbbase/example/bin/Debug/net48; data=$root/data ;;
  *) project=renrabex/renrabex.csproj; bin=renrabex/bin/Debug/net48; data=$root/data ;;
esac
out=$(dotnet build -nologo -v q "$root/$project" 2>&1) || { echo "$out"; exit 1; }

export MONO_IOMAP=all ODBCINI=$root/stubs/odbc.ini MONO_REGISTRY_PATH=$root/stubs/registry FTP_ROOT=$data/ftp
mkdir -p "$data/db" "$FTP_ROOT/pathimages/rpt-szqm/ysbmp"
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
if [ -z "$DISPLAY" ]; then
  Xvfb :77 -screen 0 1280x1024x24 >/dev/null 2>&1 & pids+=($!)
  export DISPLAY=:77
fi
/usr/bin/python3 "$root/stubs/tds/tds.py" "$data/db" "$root/renrabex/sql" & pids+=($!)
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -d "$FTP_ROOT" -u ftpuser -P ftppwd >/dev/null 2>&1 & pids+=($!)
for i in $(seq 50); do (echo >/dev/tcp/127.0.0.1/1433 && echo >/dev/tcp/127.0.0.1/2121) 2>/dev/null && break; sleep 0.2; done

cd "$root/$bin"
case "$mode" in
  test) rm -f print-jobs.txt; mono xunit.console.exe tests.dll -parallel none -noshadow "$@" ;;
  example) mono example.exe "$@" ;;
  *) mono renrabex.exe "$@" ;;
esac
