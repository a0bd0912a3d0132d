#!/usr/bin/env bash
# Builds, starts the SQL Server stand-in on 127.0.0.1:14330 with data/erp.db (db/schema.sql is loaded
# when the file is new) and serves src/fant on 127.0.0.1:8080 (nginx in front of fastcgi-mono-server4,
# see nginx.conf) until interrupted.
set -eu
cd "$(dirname "$0")"
dotnet build renrato.sln -nologo -v q
mkdir -p data/tmp
mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe --port 14330 --db data/erp.db --schema db/schema.sql &
db=$!
fastcgi-mono-server4 /applications=/:"$PWD/src/fant" /socket=tcp:127.0.0.1:9000 &
web=$!
trap 'kill $db $web 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; do
    kill -0 $db 2>/dev/null || exit 1
    sleep 0.5
done
nginx -p "$PWD/data" -c "$PWD/nginx.conf"
