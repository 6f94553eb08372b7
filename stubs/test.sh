#!/usr/bin/env bash
# Installs what the project needs (Debian's packages, as root), builds the solution, starts the
# stand-ins (stubs/start.sh) and runs the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
if [ "$(id -u)" = 0 ]; then
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light curl xvfb xauth \
		krb5-kdc krb5-admin-server krb5-user libsqlite3-0 >/dev/null
fi
dotnet build Backend.slnx
. stubs/start.sh
xvfb-run -a dotnet test Backend.slnx --no-build
