#!/usr/bin/env bash
# Stand-in for the SharePoint site that shows the address parser web part: builds the web part,
# deploys its user control where SharePoint would (_CONTROLTEMPLATES), and serves a page holding
# it with fastcgi-mono-server4 behind nginx on 127.0.0.1. "site.sh stop" stops both.
set -euo pipefail
root=$(cd "$(dirname "$0")/../.." && pwd)
site="$root/stubs/SharePointSite/obj/site"
run="$root/stubs/SharePointSite/obj/run"
port=${PORT:-8080}
fastcgi_port=${FASTCGI_PORT:-9080}

if [ "${1:-start}" = stop ]; then
  [ -f "$run/nginx.pid" ] && nginx -p "$run" -c "$run/nginx.conf" -s stop || true
  [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
  rm -f "$run/fastcgi.pid"
  echo "site stopped"
  exit 0
fi

missing=""
for package in mono-fastcgi-server4 nginx-light; do
  dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

dotnet build "$root/AddressParserWebPart/AddressParserWebPart.csproj"
out="$root/AddressParserWebPart/bin/Debug/net48"
controls="$site/_CONTROLTEMPLATES/AddressParserWebPart/VisualWebPart1"
mkdir -p "$site/bin" "$controls" "$run/logs"
cp "$out"/*.dll "$site/bin/"
cp "$root/AddressParserWebPart/src/VisualWebPart1/VisualWebPart1UserControl.ascx" "$controls/"
cp "$root/stubs/SharePointSite/Default.aspx" "$root/stubs/SharePointSite/web.config" "$site/"

cat > "$run/nginx.conf" <<CONF
daemon on;
pid $run/nginx.pid;
error_log $run/logs/error.log;
events {}
http {
  access_log $run/logs/access.log;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy;
  server {
    listen 127.0.0.1:$port;
    root $site;
    index Default.aspx;
    location / {
      fastcgi_pass 127.0.0.1:$fastcgi_port;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF

nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fastcgi_port > "$run/logs/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -p "$run" -c "$run/nginx.conf"
echo "address parser site: http://127.0.0.1:$port/Default.aspx"
