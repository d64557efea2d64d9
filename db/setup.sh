#!/usr/bin/env bash
# Installs Firebird 3 from Debian's packages when missing, starts it when it isn't running, sets
# SYSDBA's password to the one in AccesoDH.ini and creates the database from db/schema.sql when it
# doesn't exist yet.
set -euo pipefail
cd "$(dirname "$0")/.."
ini() { sed -n "s/^$1=//p" AccesoDH.ini | tr -d '\r'; }
PASSWORD=$(ini Password)
DATABASE=$(ini DataBase)

if ! command -v isql-fb >/dev/null || [ ! -x /usr/sbin/fbguard ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q firebird3.0-server firebird3.0-utils
fi

if ! pgrep -x firebird >/dev/null; then
    # Embedded access to the security database while the server is down.
    echo "create or alter user SYSDBA password '$PASSWORD';" |
        isql-fb -q -user SYSDBA /var/lib/firebird/3.0/system/security3.fdb
    /usr/sbin/fbguard -daemon -forever
    for _ in $(seq 30); do
        (: </dev/tcp/127.0.0.1/3050) 2>/dev/null && break
        sleep 1
    done
fi

if [ ! -f "$DATABASE" ]; then
    { echo "create database 'localhost:$DATABASE' user 'SYSDBA' password '$PASSWORD' default character set UTF8;"
      cat db/schema.sql; } | isql-fb -q -bail
fi
