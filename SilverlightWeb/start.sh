#!/usr/bin/env bash
# Starts the portlet site on 127.0.0.1:$PORT (default 8080): fastcgi-mono-server4 behind nginx.
# Builds the site and makes its database first when they are missing. Runs until stopped.
set -e
site=$(cd "$(dirname "$0")" && pwd)
port=${PORT:-8080}
fcgi_port=${FCGI_PORT:-$((port + 1))}
[ -f "$site/bin/SilverlightWeb.dll" ] || dotnet build "$site/SilverlightWeb.csproj"
[ -f "$site/App_Data/media.mdf" ] || bash "$site/../stubs/SqlServer/setup.sh" "$site/App_Data/media.sql" "$site/App_Data/media.mdf"
tmp=$(mktemp -d)
chmod 755 "$tmp"
cat > "$tmp/nginx.conf" <<CONF
daemon off;
pid $tmp/nginx.pid;
error_log $tmp/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $tmp/body;
    fastcgi_temp_path $tmp/fastcgi;
    client_max_body_size 100m;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location / {
            index Default.aspx;
            fastcgi_pass 127.0.0.1:$fcgi_port;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi_port &
nginx -c "$tmp/nginx.conf" &
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$tmp"' EXIT
echo "Portlet page: http://127.0.0.1:$port/portlets/Silverlight_sample/Default.aspx"
wait
