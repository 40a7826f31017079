#!/bin/bash
# Ends what ./start.sh started, by the ids it wrote.
cd "$(dirname "$0")"
for name in nginx mono receiver tds; do
    [ -f "run/$name.pid" ] && kill "$(cat "run/$name.pid")" 2> /dev/null
    rm -f "run/$name.pid"
done
service mariadb stop > /dev/null 2>&1
exit 0
