#!/usr/bin/env bash
# The start: builds the web part and serves the example SharePoint site (example/) through the
# SharePoint stand-in on http://127.0.0.1:8080/ until stopped with Ctrl+C. nginx serves the static
# files, fastcgi-mono-server4 the .aspx pages; both listen on 127.0.0.1 only.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
missing=()
command -v mcs >/dev/null || missing+=(mono-devel)
command -v nginx >/dev/null || missing+=(nginx-light)
command -v fastcgi-mono-server4 >/dev/null || missing+=(mono-fastcgi-server4)
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi
npm ci --no-audit --no-fund
dotnet build src -c Release

# The site: the example pages and content, the web part's assemblies, its resources at the
# layouts path it names, jQuery and the stand-in of SharePoint's dialog script.
site=$root/build/site
images=$site/_layouts/15/images/AEListRotatorWebpart
rm -rf build
mkdir -p "$site/bin" "$images" build/temp
cp -r example/. "$site/"
cp src/bin/Release/net48/*.dll "$site/bin/"
cp node_modules/owl.carousel/dist/owl.carousel.min.js node_modules/owl.carousel/dist/assets/owl.carousel.min.css \
  node_modules/owl.carousel/dist/assets/owl.theme.default.min.css src/images/*.png "$images/"
cp node_modules/jquery/dist/jquery.min.js stubs/sp.ui.dialog.js "$site/_layouts/15/"

cat > build/nginx.conf <<CONF
daemon off;
worker_processes 1;
pid $root/build/nginx.pid;
error_log stderr;
events {}
http {
  include /etc/nginx/mime.types;
  access_log off;
  client_body_temp_path $root/build/temp;
  fastcgi_temp_path $root/build/temp;
  server {
    listen 127.0.0.1:8080;
    root $site;
    index Default.aspx;
    location ~ ^/(bin|App_Data)/ { deny all; }
    location ~ \.aspx\$ {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF

fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9000 &
fastcgi=$!
nginx -c "$root/build/nginx.conf" &
web=$!
trap 'kill $fastcgi $web 2>/dev/null' EXIT
trap 'exit 0' INT TERM
echo "Serving the example site on http://127.0.0.1:8080/ (tool pane: http://127.0.0.1:8080/?ToolPaneView=2); Ctrl+C stops it."
wait
