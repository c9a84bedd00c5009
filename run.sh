#!/usr/bin/env bash
# Start (./run.sh [start] [--no-build]) or stop (./run.sh stop) everything the web app needs:
# MariaDB, SMTP with STARTTLS on :587, SFTP (ProFTPD) on :20, fastcgi-mono-server4 on :9000, nginx on :8080.
# Runtime files live in .run/ (git-ignored); MariaDB keeps its data in /var/lib/mysql.
set -euo pipefail
cd "$(dirname "$(readlink -f "$0")")"
# Close descriptors inherited from the caller (e.g. a flock's), so the servers started below don't hold them.
for fd in /proc/$$/fd/*; do fd=${fd##*/}; [ "$fd" -gt 2 ] && eval "exec $fd>&-"; done 2>/dev/null || true
RUN=$PWD/.run WEB=$PWD/Core/src
CMD=start BUILD=1
for a in "$@"; do
  case $a in start|stop) CMD=$a ;; --no-build) BUILD=0 ;; *) echo "usage: $0 [start|stop] [--no-build]" >&2; exit 2 ;; esac
done

running() { ps -o stat= -p "$1" 2>/dev/null | grep -qv '^Z'; }  # a zombie (slow reaper as pid 1) is not running
alive() { [ -f "$RUN/$1.pid" ] && running "$(cat "$RUN/$1.pid")"; }
stop_pid() {  # stop_pid NAME: TERM the process in .run/NAME.pid, KILL it after 10 s
  alive "$1" || { rm -f "$RUN/$1.pid"; return 0; }
  local pid; pid=$(cat "$RUN/$1.pid"); kill "$pid"
  for _ in $(seq 50); do running "$pid" || break; sleep 0.2; done
  running "$pid" && kill -9 "$pid"; rm -f "$RUN/$1.pid"; echo "stopped $1"
}
wait_port() {  # wait_port PORT NAME: up to 30 s for something to listen on 127.0.0.1:PORT
  for _ in $(seq 150); do (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.2; done
  echo "$2 does not listen on port $1 (see $RUN/$2.log)" >&2; exit 1
}
mysql_up() { mysqladmin -uroot ping >/dev/null 2>&1; }

if [ "$CMD" = stop ]; then
  stop_pid fastcgi; stop_pid nginx; stop_pid proftpd; stop_pid smtp
  if command -v mysqladmin >/dev/null && mysql_up; then mysqladmin -uroot shutdown && echo "stopped mariadb"; fi
  exit 0
fi

# 1. Debian packages, installed only when the file/command they provide is missing.
PY=/usr/bin/python3  # Debian 12's own 3.11 (has smtpd), not a pyenv python3 on PATH
declare -A need=([/usr/bin/mono]=mono-complete [/usr/bin/fastcgi-mono-server4]=mono-fastcgi-server4
  [/usr/sbin/nginx]=nginx-light [/usr/bin/mysqld_safe]=mariadb-server [/usr/sbin/proftpd]=proftpd-core
  [/usr/lib/proftpd/mod_sftp.so]=proftpd-mod-crypto [/usr/bin/openssl]=openssl
  [/usr/bin/ssh-keygen]=openssh-client [/usr/lib/libgdiplus.so.0]=libgdiplus [/usr/bin/ps]=procps [$PY]=python3
  [/usr/lib/python3/dist-packages/aiosmtpd]=python3-aiosmtpd [/etc/ca-certificates/update.d/mono-keystore]=ca-certificates-mono)
missing=(); for f in "${!need[@]}"; do [ -e "$f" ] || missing+=("${need[$f]}"); done
if [ ${#missing[@]} -gt 0 ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -q && apt-get install -y -q "${missing[@]}"
fi
mkdir -p "$RUN"

# 2. Build the web app unless it is built already (or --no-build).
if [ $BUILD = 1 ] && [ ! -f "$WEB/bin/Core.dll" ]; then
  dotnet build "$WEB/Core.csproj" -nologo -v q || { echo "build failed (--no-build skips it)" >&2; exit 1; }
fi

# 3. MariaDB. NO_NULL_COLLATION_IDS: MariaDB 10.10+ lists collations with NULL ids, and every
#    MySql.Data 6.9 connection then fails with "Object cannot be cast from DBNull".
OLD_MODE=UTF8_IS_UTF8MB3,NO_NULL_COLLATION_IDS
if ! mysql_up; then
  [ -d /var/lib/mysql/mysql ] || mysql_install_db --user=mysql --datadir=/var/lib/mysql >"$RUN/mariadb.log" 2>&1
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  touch "$RUN/mariadb.err" && chown mysql "$RUN/mariadb.err"  # Debian logs to syslog, absent here
  setsid mysqld_safe --user=mysql --old-mode=$OLD_MODE --skip-syslog --log-error="$RUN/mariadb.err" \
    >>"$RUN/mariadb.log" 2>&1 </dev/null &
  for _ in $(seq 150); do mysql_up && break; sleep 0.2; done
  mysql_up || { echo "MariaDB did not start (see $RUN/mariadb.log)" >&2; exit 1; }
fi
# Also set it at run time, in case a MariaDB started elsewhere (e.g. by the package) is running.
# The database itself is NOT created here: EF creates and fills it (an existing empty one is not filled).
mysql -uroot <<SQL
SET GLOBAL old_mode='$OLD_MODE';
CREATE OR REPLACE USER 'lanrevan'@'localhost' IDENTIFIED BY 'lanrevan', 'lanrevan'@'127.0.0.1' IDENTIFIED BY 'lanrevan';
GRANT ALL ON lanrevan.* TO 'lanrevan'@'localhost', 'lanrevan'@'127.0.0.1';
SQL

# 4. SMTP on 127.0.0.1:587 (port fixed in the code) with STARTTLS, and AUTH after it for the account of the
#    settings mailAccount/mailPassword; each mail is appended to .run/smtp.log. Its certificate (for mailHost
#    localhost: Mono checks no IP names) is trusted on this machine, Mono's store too (ca-certificates-mono's
#    hook); a new one is untrusted first, as cert-sync does not add and remove in one run.
if ! alive smtp; then
  [ -f "$RUN/smtp.key" ] || openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -keyout "$RUN/smtp.key" \
    -out "$RUN/smtp.crt" -subj "/CN=localhost" -addext "subjectAltName=DNS:localhost" -addext "basicConstraints=critical,CA:FALSE" 2>/dev/null
  TRUSTED=/usr/local/share/ca-certificates/lanrevan-smtp-localhost.crt
  if ! cmp -s "$RUN/smtp.crt" "$TRUSTED"; then
    if [ -e "$TRUSTED" ]; then rm "$TRUSTED"; update-ca-certificates >/dev/null; fi
    cp "$RUN/smtp.crt" "$TRUSTED" && update-ca-certificates >/dev/null
  fi
  cat >"$RUN/smtp.py" <<'EOF'
import ssl, sys, threading, warnings
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult
port, cert, key, log, login, password = sys.argv[1:]

class Handler:
    async def handle_DATA(self, server, session, envelope):
        with open(log, "a", encoding="utf-8") as f:
            f.write(envelope.original_content.decode("utf-8", "replace").replace("\r\n", "\n") + "\n----- END OF MESSAGE -----\n")
        return "250 OK"

def authenticator(server, session, envelope, mechanism, auth_data):
    ok = (auth_data.login, auth_data.password) == (login.encode(), password.encode())
    return AuthResult(success=ok, handled=False)  # not handled: a wrong password gets 535

warnings.simplefilter("ignore", DeprecationWarning)
tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
tls.load_cert_chain(cert, key)
tls.minimum_version = ssl.TLSVersion.TLSv1  # Mono 6.8's SmtpClient offers TLS 1.0 only
tls.set_ciphers("DEFAULT:@SECLEVEL=0")       # which OpenSSL 3 allows at security level 0 only
Controller(Handler(), hostname="127.0.0.1", port=int(port), tls_context=tls, require_starttls=True,
           authenticator=authenticator, auth_required=True).start()
threading.Event().wait()
EOF
  setsid "$PY" -u "$RUN/smtp.py" 587 "$RUN/smtp.crt" "$RUN/smtp.key" "$RUN/smtp.log" egzaminy@lanrevan.local lanrevan \
    >>"$RUN/smtp.out" 2>&1 </dev/null &
  echo $! >"$RUN/smtp.pid"; wait_port 587 smtp
fi

# 5. SFTP on 127.0.0.1:20 (port fixed in the code): ProFTPD's mod_sftp, virtual user lekcje/lekcje123
#    chrooted to .run/sftp. ed25519 host key: SSH.NET 2020.0.2 fails on ECDSA under Mono.
if ! alive proftpd; then
  mkdir -p "$RUN/sftp" && chown nobody:nogroup "$RUN/sftp"
  [ -f "$RUN/sftp_host_ed25519" ] || ssh-keygen -q -t ed25519 -N '' -f "$RUN/sftp_host_ed25519"
  (umask 077; echo "lekcje:$(openssl passwd -6 lekcje123):$(id -u nobody):$(getent group nogroup | cut -d: -f3)::$RUN/sftp:/bin/false" >"$RUN/sftp.passwd")
  cat >"$RUN/proftpd.conf" <<EOF
ModulePath /usr/lib/proftpd
LoadModule mod_sftp.c
ServerType standalone
DefaultAddress 127.0.0.1
SocketBindTight on
Port 20
User nobody
Group nogroup
PidFile $RUN/proftpd.pid
ScoreboardFile $RUN/proftpd.scoreboard
DelayTable $RUN/proftpd.delay
SystemLog $RUN/proftpd.log
TransferLog $RUN/proftpd-xfer.log
WtmpLog off
UseReverseDNS off
AuthOrder mod_auth_file.c
AuthUserFile $RUN/sftp.passwd
RequireValidShell off
DefaultRoot ~
SFTPEngine on
SFTPLog $RUN/sftp.log
SFTPHostKey $RUN/sftp_host_ed25519
SFTPAuthMethods password
<Directory />
  AllowOverwrite on
</Directory>
EOF
  setsid proftpd -n -c "$RUN/proftpd.conf" >>"$RUN/proftpd.log" 2>&1 </dev/null &
  echo $! >"$RUN/proftpd.pid"; wait_port 20 proftpd
fi

# 6. Mono knows only IANA zone ids but honours TZDIR: a copy of the zoneinfo tree (symlinks)
#    plus the Windows id the code asks for.
if [ ! -e "$RUN/zoneinfo/Central European Standard Time" ]; then
  rm -rf "$RUN/zoneinfo" && mkdir -p "$RUN/zoneinfo" && cp -rs /usr/share/zoneinfo/. "$RUN/zoneinfo/"
  ln -s /usr/share/zoneinfo/Europe/Warsaw "$RUN/zoneinfo/Central European Standard Time"
fi

# 7. FastCGI server: always (re)started, so that a new build is picked up.
stop_pid fastcgi
(cd "$WEB" && TZDIR="$RUN/zoneinfo" MONO_IOMAP=all exec setsid fastcgi-mono-server4 \
  /applications=/:"$WEB" /socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 </dev/null) &
echo $! >"$RUN/fastcgi.pid"; wait_port 9000 fastcgi

# 8. nginx on 127.0.0.1:8080 in front of it, with every path it writes in .run/; on 127.0.0.1:80 it also
#    stands in for the lesson-file web server that the code names (http://lessons.example/atum_files/),
#    serving the SFTP root, with lessons.example resolved to this machine.
grep -q '[[:space:]]lessons\.example\([[:space:]]\|$\)' /etc/hosts || echo '127.0.0.1 lessons.example' >>/etc/hosts
if ! alive nginx; then
  cat >"$RUN/nginx.conf" <<EOF
daemon on; worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/nginx-tmp/body; proxy_temp_path $RUN/nginx-tmp/proxy;
  fastcgi_temp_path $RUN/nginx-tmp/fastcgi; uwsgi_temp_path $RUN/nginx-tmp/uwsgi; scgi_temp_path $RUN/nginx-tmp/scgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:8080;
    root $WEB;
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
  server {
    listen 127.0.0.1:80;
    server_name lessons.example;
    include /etc/nginx/mime.types;
    location /atum_files/ { alias $RUN/sftp/; }
  }
}
EOF
  mkdir -p "$RUN/nginx-tmp"
  nginx -c "$RUN/nginx.conf" -e "$RUN/nginx-error.log"; wait_port 8080 nginx
fi

echo "http://127.0.0.1:8080/"
