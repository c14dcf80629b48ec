#!/usr/bin/env bash
# Installs what is missing, builds, and starts on 127.0.0.1 everything the report needs: MariaDB
# with the schema, the SQL Server stand-in, the exchange's FTP folder and the web host behind nginx.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
PACKAGES="mono-devel mono-fastcgi-server4 nginx-light mariadb-server python3-pymysql python3-pyftpdlib curl"
if ! dpkg -s $PACKAGES >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PACKAGES >/dev/null
fi
dotnet build -nologo -v q stubs/Stubs.csproj
mkdir -p var/ftp var/zip var/unzip var/span

# Stops what an earlier start left running.
for pid in var/*.pid; do
    if [ -f "$pid" ]; then kill "$(cat "$pid")" 2>/dev/null || true; rm -f "$pid"; fi
done
sleep 1

service mariadb start >/dev/null
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS spanfo;
CREATE USER IF NOT EXISTS spanfo@localhost IDENTIFIED BY 'spanfo';
GRANT ALL ON spanfo.* TO spanfo@localhost;
SQL
mariadb spanfo < db/schema.sql

start() {
    name=$1; shift
    (cd "${DIR:-.}" && exec nohup "$@") > "var/$name.log" 2>&1 &
    echo $! > "var/$name.pid"
}
start tds /usr/bin/python3 stubs/tds.py 14330
start ftp /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -d var/ftp -u nsccl -P nsccl
DIR=src start web fastcgi-mono-server4 /applications=/:. /socket=tcp:127.0.0.1:9000
cat > var/nginx.conf <<EOF
pid $ROOT/var/nginx.pid;
error_log $ROOT/var/nginx.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $ROOT/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
EOF
nginx -c "$ROOT/var/nginx.conf" -p "$ROOT/var/"
for i in $(seq 60); do
    curl -sf -o /dev/null http://127.0.0.1:8080/Login.aspx && break
    sleep 1
done
echo "Sign in at http://127.0.0.1:8080/Login.aspx"
