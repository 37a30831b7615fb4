#!/bin/sh
# Starts the stand-in server (see the README) on this machine's loopback, in the background:
#   stubs/StandInServer/start.sh [PORT [USER:PASSWORD]]
# It makes a certificate authority of its own and a certificate for localhost signed by it (once, under
# ~/.config/evroria-standin), has this machine trust the authority (the system's and Mono's certificate stores;
# run as root), gives the certificate to the server (Mono's HttpListener takes it from ~/.config/.mono/httplistener),
# then starts bin/Debug/net48/StandInServer.exe and waits until it answers. stop.sh ends it.
set -e
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-48481}
user=${2:-technician:evroria}
dir=$HOME/.config/evroria-standin
mkdir -p "$dir" "$HOME/.config/.mono/httplistener"
if [ ! -f "$dir/ca.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=EvroRia stand-in server CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
    -keyout "$dir/ca.key" -out "$dir/ca.crt" 2>/dev/null
fi
# Mono's TLS (BoringSSL) refuses a key whose private numbers begin with a zero byte in the .pvk (one key in tens):
# such a server key is made again.
shorter() {
  openssl rsa -in "$1" -traditional -outform DER 2>/dev/null | openssl asn1parse -inform DER |
    awk -F: '/INTEGER/ { n++; if (n >= 4 && length($NF) < (n == 4 ? 512 : 256)) short = 1 } END { exit !short }'
}
while [ ! -f "$dir/server.crt" ] || shorter "$dir/server.key"; do
  openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$dir/server.key" -out "$dir/server.csr" 2>/dev/null
  printf 'subjectAltName=DNS:localhost\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n' > "$dir/server.ext"
  openssl x509 -req -in "$dir/server.csr" -CA "$dir/ca.crt" -CAkey "$dir/ca.key" -CAcreateserial -days 3650 \
    -extfile "$dir/server.ext" -out "$dir/server.crt" 2>/dev/null
done
if [ ! -f /usr/local/share/ca-certificates/evroria-standin-ca.crt ] || ! cmp -s "$dir/ca.crt" /usr/local/share/ca-certificates/evroria-standin-ca.crt; then
  cp "$dir/ca.crt" /usr/local/share/ca-certificates/evroria-standin-ca.crt
  update-ca-certificates >/dev/null 2>&1 || true
  # Mono takes the whole system bundle: given one certificate alone, cert-sync leaves its new store empty.
  cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
fi
openssl x509 -in "$dir/server.crt" -outform DER -out "$HOME/.config/.mono/httplistener/$port.cer"
openssl rsa -in "$dir/server.key" -outform PVK -pvk-none -out "$HOME/.config/.mono/httplistener/$port.pvk" 2>/dev/null
"$here/stop.sh" "$port" 2>/dev/null || true
nohup mono "$here/bin/Debug/net48/StandInServer.exe" --port "$port" --data "$dir/data-$port" --user "$user" \
  > "$dir/server-$port.log" 2>&1 &
echo $! > "$dir/server-$port.pid"
for i in $(seq 1 50); do
  if curl -s -o /dev/null --cacert "$dir/ca.crt" "https://localhost:$port/depot/request"; then
    echo "Stand-in server on https://localhost:$port/ (pid $(cat "$dir/server-$port.pid"), log $dir/server-$port.log)"
    exit 0
  fi
  sleep 0.2
done
echo "The stand-in server did not start; see $dir/server-$port.log" >&2
exit 1
