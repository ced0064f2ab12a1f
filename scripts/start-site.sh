#!/usr/bin/env bash
# Serves the LobbyCentral site: nginx in front of mono-fastcgi-server4 on 127.0.0.1, then prints its URL.
# It builds nothing: build first (dotnet build LobbyCentral.slnx). Idempotent: a host already serving the same
# web root on the port is kept. jQuery comes from npm into the web root's git-ignored scripts/lib/.
#   LC_WEB_ROOT  web root (default: the repo's 002_ServiceCenterWeb/src/ServiceCenter_Web)
#   LC_WEB_PORT  port (default 8080)
#   scripts/start-site.sh stop   stops the host on LC_WEB_PORT
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
port=${LC_WEB_PORT:-8080}
web=$(cd "${LC_WEB_ROOT:-$root/002_ServiceCenterWeb/src/ServiceCenter_Web}" && pwd)
run=${TMPDIR:-/tmp}/lobbycentral-site-$port
url=http://127.0.0.1:$port/

alive() { [ -f "$run/$1.pid" ] && kill -0 "$(cat "$run/$1.pid")" 2>/dev/null; }
stop() {
    for p in nginx fastcgi; do
        if alive $p; then kill "$(cat "$run/$p.pid")" 2>/dev/null || true; fi
        rm -f "$run/$p.pid"
    done
    rm -f "$run/fcgi.sock"
}

if [ "${1:-}" = stop ]; then stop; echo "stopped $url"; exit 0; fi

if [ ! -f "$web/bin/ServiceCenter_Web.dll" ]; then
    echo "$web/bin/ServiceCenter_Web.dll is missing: run dotnet build LobbyCentral.slnx first" >&2
    exit 1
fi

# jQuery from the npm registry (cached in the git-ignored .data/npm of the checkout)
if [ ! -f "$web/scripts/lib/jquery.min.js" ]; then
    npmdir=$root/.data/npm
    if [ ! -f "$npmdir/node_modules/jquery/dist/jquery.min.js" ]; then
        mkdir -p "$npmdir"
        npm install --silent --no-save --no-audit --no-fund --prefix "$npmdir" jquery@3.7.1 >/dev/null
    fi
    mkdir -p "$web/scripts/lib"
    cp "$npmdir/node_modules/jquery/dist/jquery.min.js" "$web/scripts/lib/"
fi

if alive nginx && alive fastcgi && [ "$(cat "$run/webroot" 2>/dev/null)" = "$web" ]; then
    echo "$url"
    exit 0
fi
stop
mkdir -p "$run/tmp"
echo "$web" > "$run/webroot"

# as root, the workers stay root too: they must reach the socket and the web root
user=""; [ "$(id -u)" = 0 ] && user="user root;"
cat > "$run/nginx.conf" <<EOF
$user
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 256; }
http {
    include /etc/nginx/mime.types;
    access_log off;
    client_body_temp_path $run/tmp/body;
    fastcgi_temp_path $run/tmp/fastcgi;
    proxy_temp_path $run/tmp/proxy;
    uwsgi_temp_path $run/tmp/uwsgi;
    scgi_temp_path $run/tmp/scgi;
    client_max_body_size 50m;
    server {
        listen 127.0.0.1:$port;
        root $web;
        location ~* ^/(bin|obj)/ { return 404; }
        location ~* \.(js|css|png|gif|jpg|jpeg|ico|svg|html|woff2?|ttf)$ { try_files \$uri =404; }
        location / {
            fastcgi_pass unix:$run/fcgi.sock;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_read_timeout 300;
        }
    }
}
EOF

# the host runs detached; its logs stay in $run
setsid fastcgi-mono-server4 --applications=/:"$web" --socket=unix:"$run/fcgi.sock" \
    --logfile="$run/fastcgi.log" --loglevels=Standard </dev/null >"$run/fastcgi.out" 2>&1 &
echo $! > "$run/fastcgi.pid"
for i in $(seq 1 100); do [ -S "$run/fcgi.sock" ] && break; sleep 0.1; done
nginx -c "$run/nginx.conf" -p "$run" 2>"$run/nginx-start.log"

# first request compiles the application: wait until it answers
for i in $(seq 1 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' --max-time 60 "${url}handlers/ServerTime.ashx" || true)
    [ "$code" != 000 ] && [ "$code" != 502 ] && break
    sleep 0.5
done
echo "$url"
