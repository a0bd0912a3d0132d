#!/usr/bin/env bash
# Builds, starts the SQL Server stand-in on 127.0.0.1:14330 with data/erp.db (db/schema.sql is loaded
# when the file is new) and serves src/fant with xsp4 on 127.0.0.1:8080 until interrupted.
set -eu
cd "$(dirname "$0")"
dotnet build renrato.sln -nologo -v q
mkdir -p data
mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe --port 14330 --db data/erp.db --schema db/schema.sql &
db=$!
trap 'kill $db 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; do
    kill -0 $db 2>/dev/null || exit 1
    sleep 0.5
done
xsp4 --address 127.0.0.1 --port 8080 --root src/fant --nonstop
