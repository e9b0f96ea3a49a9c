#!/bin/bash
# Starts the host (README-host.md): builds it, installs what is missing, copies the modules' views,
# starts fastcgi-mono-server4 behind nginx on http://127.0.0.1:8080/ and waits until the site answers.
# "host/start.sh stop" stops both, and the remote services stand-in if this script started it.
set -e
HOST="$(cd "$(dirname "$0")" && pwd)"
ROOT="$(dirname "$HOST")"
RUN="$HOST/.run"
PORT="${HOST_PORT:-8080}"
FCGI_PORT="${HOST_FCGI_PORT:-9000}"

stop() {
  if [ -f "$RUN/nginx.pid" ]; then nginx -c "$RUN/nginx.conf" -p "$RUN" -s stop 2>/dev/null || kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true; rm -f "$RUN/nginx.pid"; fi
  if [ -f "$RUN/fastcgi.pid" ]; then kill -- "-$(cat "$RUN/fastcgi.pid")" 2>/dev/null || kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null || true; rm -f "$RUN/fastcgi.pid"; fi
}

if [ "$1" = "stop" ]; then
  stop
  if [ -f "$RUN/remote.pid" ]; then kill "$(cat "$RUN/remote.pid")" 2>/dev/null || true; rm -f "$RUN/remote.pid"; fi
  echo "host stopped"; exit 0
fi

# What the site runs on: installed only when a command is missing.
missing=""
command -v mono >/dev/null || missing="$missing mono-complete"
command -v fastcgi-mono-server4 >/dev/null || missing="$missing mono-fastcgi-server4"
command -v nginx >/dev/null || missing="$missing nginx"
ldconfig -p 2>/dev/null | grep -q libsqlite3.so.0 || missing="$missing libsqlite3-0"
[ -f /usr/share/javascript/jquery/jquery.min.js ] || missing="$missing libjs-jquery"
[ -f /usr/share/javascript/jquery-ui/jquery-ui.min.js ] || missing="$missing libjs-jquery-ui"
[ -f /usr/share/javascript/json/json2.js ] || missing="$missing libjs-json"
if [ -n "$missing" ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -q && apt-get install -y -q $missing
fi

stop
mkdir -p "$RUN" "$HOST/App_Data"

# The remote services stand-in (web.config's proxy, 127.0.0.1:8888), unless something listens there:
# its certificate made and trusted by make-ca.sh, then built and started; its pid in .run/remote.pid.
if ! (echo > /dev/tcp/127.0.0.1/8888) 2>/dev/null; then
  sh "$ROOT/stubs/RemoteServices/make-ca.sh"
  dotnet build "$ROOT/stubs/RemoteServices/RemoteServices.csproj" -nologo -v q
  setsid mono "$ROOT/stubs/RemoteServices/bin/Debug/net48/RemoteServices.exe" > "$RUN/remote.log" 2>&1 < /dev/null &
  echo $! > "$RUN/remote.pid"
  for i in $(seq 1 30); do (echo > /dev/tcp/127.0.0.1/8888) 2>/dev/null && break; sleep 0.5; done
fi
dotnet build "$HOST/Fenrotor.Host.csproj" -nologo -v q

# Each module's views, handlers and resources go where its code loads them from: DesktopModules/<folder>/...
grep -o '<module [^>]*' "$HOST/site.xml" | while read -r line; do
  folder=$(echo "$line" | sed -n 's/.* folder="\([^"]*\)".*/\1/p')
  source=$(echo "$line" | sed -n 's/.* source="\([^"]*\)".*/\1/p')
  [ -n "$folder" ] && [ -n "$source" ] || continue
  (cd "$ROOT/$source" && find . \( -name '*.ascx' -o -name '*.cshtml' -o -name '*.resx' -o -name '*.js' -o -name '*.css' -o -name '*.ashx' \) -not -path './bin/*' -not -path './obj/*') | while read -r f; do
    mkdir -p "$HOST/DesktopModules/$folder/$(dirname "$f")"
    # Copied once: a view's file time is what some modules' trial periods count from.
    cp -n "$ROOT/$source/$f" "$HOST/DesktopModules/$folder/$f"
    # Scripts under the module's Portals/ are the portal's files, which its code loads from ~/Portals/.
    case "$f" in ./Portals/*.js) mkdir -p "$HOST/$(dirname "$f")"; cp -n "$ROOT/$source/$f" "$HOST/$f";; esac
  done
  # Resources also go to the folder the module's code reads them from, when it names another one.
  resources=$(echo "$line" | sed -n 's/.* resourceFolder="\([^"]*\)".*/\1/p')
  [ -n "$resources" ] || continue
  (cd "$ROOT/$source" && find . -name '*.resx' -not -path './bin/*' -not -path './obj/*') | while read -r f; do
    mkdir -p "$HOST/DesktopModules/$resources/$(dirname "$f")"
    cp -n "$ROOT/$source/$f" "$HOST/DesktopModules/$resources/$f"
  done
done

# The shared user controls (Fenrotor.Web.UI.WebUserControls.Dnn) go where the modules' views register them: ~/controls/.
mkdir -p "$HOST/controls"
cp -n "$ROOT"/Fenrotor.Web.UI.WebUserControls.Dnn/src/*.ascx "$HOST/controls/"

# DNN's shared scripts (jQuery and jQuery UI on every page, json2), from Debian's packages.
mkdir -p "$HOST/Resources/Shared/Scripts/jquery"
cp /usr/share/javascript/jquery/jquery.min.js /usr/share/javascript/jquery-ui/jquery-ui.min.js "$HOST/Resources/Shared/Scripts/jquery/"
cp /usr/share/javascript/json/json2.js "$HOST/Resources/Shared/Scripts/"

cat > "$RUN/nginx.conf" <<CONF
daemon on;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/body;
  fastcgi_temp_path $RUN/fastcgi-temp;
  proxy_temp_path $RUN/proxy-temp;
  uwsgi_temp_path $RUN/uwsgi-temp;
  scgi_temp_path $RUN/scgi-temp;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$PORT;
    root $HOST;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_read_timeout 300;
    }
  }
}
CONF

cd "$HOST"
# Mono reads "/path" as an absolute file: URI unless told to do as .NET does.
export MONO_URI_DOTNETRELATIVEORABSOLUTE=true
setsid fastcgi-mono-server4 /applications=/:"$HOST" /socket=tcp:127.0.0.1:$FCGI_PORT /printlog=True \
  > "$RUN/fastcgi.log" 2>&1 < /dev/null &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf" -p "$RUN"

# The first request compiles the site and runs Global.asax (database scripts): it may take a while.
for i in $(seq 1 180); do
  code=$(curl -s -o /dev/null -w '%{http_code}' -m 120 "http://127.0.0.1:$PORT/Default.aspx" || true)
  if [ "$code" = "200" ]; then echo "host answers on http://127.0.0.1:$PORT/"; exit 0; fi
  if [ "$code" = "500" ]; then echo "host answers with an error (HTTP 500); see http://127.0.0.1:$PORT/Default.aspx and $RUN/fastcgi.log" >&2; exit 1; fi
  sleep 1
done
echo "host did not answer; see $RUN/fastcgi.log" >&2
tail -n 40 "$RUN/fastcgi.log" >&2
exit 1
