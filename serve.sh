#!/usr/bin/env bash
# Starts MariaDB, loads db/schema.sql anew (the cdview database and its login), then runs the SQL Server
# stand-in (stubs/SqlServer) in the foreground on 127.0.0.1:1433, where src/App.config's conStr points.
set -euo pipefail
cd "$(dirname "$0")"
if ! dpkg -s mariadb-server >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server
fi
service mariadb status >/dev/null 2>&1 || service mariadb start
mariadb < db/schema.sql
dotnet build stubs/SqlServer --nologo -v q >/dev/null
exec dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$@"
