#!/usr/bin/env bash
# Serves the WebForms pages of ImportExport on http://127.0.0.1:${WEB_PORT:-8080}/ : nginx in front of Mono's
# FastCGI server (mono-fastcgi-server4), against the database timetrack of the local MariaDB.
# Usage: scripts/web.sh [--db]   builds the pages, starts MariaDB, FastCGI and nginx (restarting them if running);
#                                the database timetrack is created from the schema (scripts/db.sh timetrack) when it is
#                                missing, or anew with --db
#        scripts/web.sh stop     stops FastCGI and nginx
# Sign in at /Login.aspx (a stand-in: choose a user of the Users table).
set -euo pipefail
cd "$(dirname "$0")/.."
root="$PWD/ImportExport"
run="${TMPDIR:-/tmp}/timetrack-web"
web_port="${WEB_PORT:-8080}"
fastcgi_port="${FASTCGI_PORT:-9000}"
mkdir -p "$run"

stop() {
  if [ -f "$run/nginx.pid" ]; then kill "$(cat "$run/nginx.pid")" 2>/dev/null || true; rm -f "$run/nginx.pid"; fi
  if [ -f "$run/fastcgi.pid" ]; then kill -- "-$(cat "$run/fastcgi.pid")" 2>/dev/null || true; rm -f "$run/fastcgi.pid"; fi
}

if [ "${1:-}" = "stop" ]; then
  stop
  echo "web.sh: stopped"
  exit 0
fi

# The database: the server is started as scripts/db.sh does; the schema is loaded when asked or when the database is missing.
sql() { mariadb --protocol=socket -uroot "$@"; }
if [ "${1:-}" = "--db" ] || [ ! -d /var/lib/mysql/mysql ]; then
  scripts/db.sh timetrack
else
  if ! sql -e 'SELECT 1' >/dev/null 2>&1; then
    mkdir -p /run/mysqld
    chown mysql:mysql /run/mysqld 2>/dev/null || true
    (setsid mariadbd-safe --user=mysql --lower-case-table-names=1 >/dev/null 2>&1 < /dev/null &)
    for _ in $(seq 1 60); do sql -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 1; done
  fi
  sql -N -e "SHOW DATABASES LIKE 'timetrack'" | grep -qx timetrack || scripts/db.sh timetrack
fi

dotnet build ImportExport/ImportExport.csproj -v q -nologo

stop
# The pages name their folders with "\" (Windows paths): MONO_IOMAP maps them.
export MONO_IOMAP=all
setsid fastcgi-mono-server4 --applications=/:"$root" --socket=tcp:127.0.0.1:"$fastcgi_port" \
  --logfile="$run/fastcgi.log" --loglevels=Standard > "$run/fastcgi.out" 2>&1 < /dev/null &
echo $! > "$run/fastcgi.pid"

cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $run/nginx-access.log;
    client_body_temp_path $run/client_body;
    fastcgi_temp_path $run/fastcgi_temp;
    proxy_temp_path $run/proxy_temp;
    uwsgi_temp_path $run/uwsgi_temp;
    scgi_temp_path $run/scgi_temp;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$web_port;
        root $root;
        location = / { return 302 /Login.aspx; }
        location / {
            fastcgi_pass 127.0.0.1:$fastcgi_port;
            fastcgi_param QUERY_STRING \$query_string;
            fastcgi_param REQUEST_METHOD \$request_method;
            fastcgi_param CONTENT_TYPE \$content_type;
            fastcgi_param CONTENT_LENGTH \$content_length;
            fastcgi_param SCRIPT_NAME \$fastcgi_script_name;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_param REQUEST_URI \$request_uri;
            fastcgi_param DOCUMENT_URI \$document_uri;
            fastcgi_param DOCUMENT_ROOT \$document_root;
            fastcgi_param SERVER_PROTOCOL \$server_protocol;
            fastcgi_param GATEWAY_INTERFACE CGI/1.1;
            fastcgi_param REMOTE_ADDR \$remote_addr;
            fastcgi_param REMOTE_PORT \$remote_port;
            fastcgi_param SERVER_ADDR \$server_addr;
            fastcgi_param SERVER_PORT \$server_port;
            fastcgi_param SERVER_NAME \$server_name;
            fastcgi_param HTTP_HOST \$host:\$server_port;
        }
    }
}
CONF
nginx -c "$run/nginx.conf" -p "$run"

for _ in $(seq 1 120); do
  code="$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$web_port/Login.aspx" || true)"
  [ "$code" = "200" ] && break
  sleep 1
done
[ "$code" = "200" ] || { echo "web.sh: the pages did not answer (see $run/fastcgi.log, $run/nginx-error.log)" >&2; exit 1; }
echo "web.sh: http://127.0.0.1:$web_port/Login.aspx (logs in $run)"
