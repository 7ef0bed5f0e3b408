#!/bin/bash
# Builds the Leave web service and serves it at http://127.0.0.1:8080/Leave.asmx until stopped (run as root).
set -e
cd "$(dirname "$0")"
service mariadb status >/dev/null || service mariadb start
mariadb -e "CREATE DATABASE IF NOT EXISTS leavedb; CREATE USER IF NOT EXISTS leavedb@localhost IDENTIFIED BY 'leavedb';
  GRANT ALL ON leavedb.* TO leavedb@localhost"
mariadb leavedb < schema.sql
dotnet build src/Leave.csproj
trap 'kill $(jobs -p) 2>/dev/null' EXIT
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c nginx.conf &
wait
