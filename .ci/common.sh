# Sourced (from the repo root) by .ci/db-setup, .ci/pimserver-start and tests/PullRemoteTarget/start: what they share.

# The MySQL password of an endpoint of 002's PimServerConnectionpoints, its name as the source writes it (LocalServerAndDBName,
# '"Testdatenbank"'), taken from the source so that it stays in sync.
endpoint_password() {
    python3 - "$1" <<'PY'
import re, sys
src = open("002_PIMData/src/PIMData/PimServerConnectionpoints.cs", encoding="utf-8-sig").read()
m = re.search(r'name\s*:\s*' + re.escape(sys.argv[1]) + r'\s*,.*?mysqlPassword\s*:\s*"([^"]*)"', src, re.S)
if not m: raise SystemExit("password of the endpoint %s not found" % sys.argv[1])
print(m.group(1))
PY
}

# Background services must not keep the caller's open files (e.g. a flock on a build lock): close all but 0-2.
close_fds() {
    local fd n
    for fd in /proc/self/fd/*; do
        n=${fd##*/}
        case $n in 0|1|2|255) ;; *) eval "exec $n>&-" 2>/dev/null || true ;; esac
    done
}

# trust_cert HOST SAN KEY CRT NAME: once, a self-signed certificate for HOST (subjectAltName SAN) in KEY and CRT (the key
# readable by MariaDB's user), trusted by the machine as NAME.crt (update-ca-certificates) and by Mono (cert-sync).
trust_cert() {
    local trusted=/usr/local/share/ca-certificates/$5.crt
    [ -f "$trusted" ] && [ -f "$3" ] && return
    openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=$1" -addext "subjectAltName=$2" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
        -addext "extendedKeyUsage=serverAuth" -keyout "$3" -out "$4" 2>/dev/null
    chmod 644 "$3"
    cp "$4" "$trusted"
    update-ca-certificates >/dev/null
    cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
}

# start_pimserver STATE URL ARGS...: stops the stand-in started before with STATE (STATE/server.pid), starts the one built by
# .ci/pimserver-start (/tmp/pimserver/bin) with ARGS in the background (log STATE/server.log) and waits until URL answers.
start_pimserver() {
    local state=$1 url=$2 code
    shift 2
    if [ -f "$state/server.pid" ] && kill -0 "$(cat "$state/server.pid")" 2>/dev/null; then
        kill "$(cat "$state/server.pid")"; sleep 1
    fi
    ( close_fds; exec setsid nohup dotnet /tmp/pimserver/bin/PimServer.dll "$@" >"$state/server.log" 2>&1 </dev/null ) &
    echo $! >"$state/server.pid"
    for _ in $(seq 60); do
        code=$(curl -s -o /dev/null -w '%{http_code}' "$url/api/v1/Picture?file=A" || true)
        [ "$code" = 404 ] && return
        sleep 1
    done
    echo "the PIM server stand-in on $url does not answer" >&2
    cat "$state/server.log" >&2
    exit 1
}
