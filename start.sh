#!/bin/bash
# Installs what the page needs, builds it and starts it on http://127.0.0.1:8080/ with its stand-ins:
# MariaDB with the three databases (db/, stubs/sample-data.sql), the TDS stand-in on 14330, the receiver on 8090,
# fastcgi-mono-server4 on 9000 behind nginx. ./stop.sh ends them.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/run
if ! command -v fastcgi-mono-server4 > /dev/null || ! command -v nginx > /dev/null || ! command -v mariadbd > /dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mono-fastcgi-server4 nginx-light mariadb-server
fi
./stop.sh
mkdir -p "$RUN"
dotnet build src
dotnet build stubs/TdsServer -o "$RUN/tds"
ln -sf ../stubs/SignIn.aspx src/SignIn.aspx

service mariadb start
for db in pgw om webadmin; do
    mariadb -e "DROP DATABASE IF EXISTS $db; CREATE DATABASE $db; CREATE USER IF NOT EXISTS 'pg'@'%' IDENTIFIED BY 'pg'; GRANT ALL ON $db.* TO 'pg'@'%';"
done
mariadb webadmin < db/webadmin.sql
mariadb pgw < db/shared.sql
mariadb pgw < db/pgw.sql
mariadb om < db/shared.sql
mariadb om < db/om.sql
mariadb < stubs/sample-data.sql

"$RUN/tds/TdsServer" 14330 > "$RUN/tds.log" 2>&1 &
echo $! > "$RUN/tds.pid"
python3 stubs/receiver.py 8090 "$RUN/receiver.log" > "$RUN/receiver.out" 2>&1 &
echo $! > "$RUN/receiver.pid"
fastcgi-mono-server4 /applications=/:"$ROOT/src/" /socket=tcp:127.0.0.1:9000 > "$RUN/mono.log" 2>&1 &
echo $! > "$RUN/mono.pid"
cat > "$RUN/nginx.conf" <<NGINX
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $ROOT/src;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
NGINX
nginx -c "$RUN/nginx.conf"
for i in $(seq 60); do
    curl -sf -o /dev/null http://127.0.0.1:8080/SignIn.aspx && echo "Started: http://127.0.0.1:8080/SignIn.aspx" && exit 0
    sleep 2
done
echo "The page did not answer; see $RUN/*.log" >&2
exit 1
