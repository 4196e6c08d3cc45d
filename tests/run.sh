#!/usr/bin/env bash
# Installs what is missing here (Debian's mono-complete, xvfb, mariadb-server), builds the
# solution and runs every test under Xvfb. Arguments go on to xunit.console (e.g. -class NAME).
set -eu
cd "$(dirname "$0")/.."
need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v xvfb-run >/dev/null || need="$need xvfb"
[ -x /usr/sbin/mariadbd ] || need="$need mariadb-server"
if [ -n "$need" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
dotnet build Pensionsplanung.slnx -nologo -v q
run=$(mktemp -d)
export MONO_IOMAP=all MONO_REGISTRY_PATH="$run/registry" XDG_DATA_HOME="$run/data" XDG_CONFIG_HOME="$run/config"
export PATH="$PATH:/usr/sbin"
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
xvfb-run -a mono "$runner" tests/Pensionsplanung.Tests/bin/Debug/net48/Pensionsplanung.Tests.dll \
  -noshadow -parallel none -xml "${TEST_RESULTS:-$run/results.xml}" "$@" || status=$?
pkill -f "$run/data" 2>/dev/null || true
exit $status
