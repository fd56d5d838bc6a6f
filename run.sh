#!/usr/bin/env bash
# The NEFT transactions page on this machine: ./run.sh start | stop | test
# start builds the libraries into src/bin, starts MariaDB and loads db/WebAdmin.sql, then serves src/
# with fastcgi-mono-server4 behind nginx on 127.0.0.1; stop stops them; test starts, runs the tests and stops.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD STATE=/tmp/neft-site PORT=8080 FCGI_PORT=9000
URL=http://127.0.0.1:$PORT/PaymentGateway/NEFTTransactions.aspx

start() {
    dotnet build FT/FT.csproj -o src/bin -nologo -v q
    dotnet build stubs/EnterpriseLibrary.Data -o src/bin -nologo -v q
    service mariadb start
    mariadb < db/WebAdmin.sql
    mkdir -p $STATE
    fastcgi-mono-server4 /applications=/:$ROOT/src/ /socket=tcp:127.0.0.1:$FCGI_PORT > $STATE/fastcgi.log 2>&1 &
    echo $! > $STATE/fastcgi.pid
    cat > $STATE/nginx.conf <<EOF
pid $STATE/nginx.pid;
error_log $STATE/nginx-error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT/src;
        location / {
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
EOF
    nginx -c $STATE/nginx.conf
    # the first request compiles the page
    for i in $(seq 60); do curl -sf -o /dev/null $URL && break; sleep 2; done
    echo "$URL?type=1&UserId=U1001&Product=WAVE2&GroupId=G1&SessionId=S1&Theme=D"
}

stop() {
    nginx -c $STATE/nginx.conf -s stop || true
    kill "$(cat $STATE/fastcgi.pid)" || true
    service mariadb stop
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    test) start; trap stop EXIT; dotnet test tests ;;
    *) echo "usage: $0 start|stop|test"; exit 2 ;;
esac
