#!/usr/bin/env bash
# Serwer IMAP (Dovecot z Debiana) dla testu pobierania załączników e-mail: własna konfiguracja w folderze DIR, tylko imaps na 127.0.0.1:PORT.
#   dovecot.sh start DIR PORT | deliver DIR PLIK.eml | stop DIR
set -euo pipefail
cmd=$1; dir=$2
conf="$dir/dovecot.conf"
user=etl@test.local
case "$cmd" in
start)
  port=$3
  mkdir -p "$dir/base" "$dir/home"
  chmod 755 "$dir"
  openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=127.0.0.1" -addext "subjectAltName=IP:127.0.0.1" \
    -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
  # certyfikat zaufany na czas testu
  cp "$dir/cert.pem" /usr/local/share/ca-certificates/etl-test-imap.crt
  update-ca-certificates >/dev/null 2>&1
  uid=$(id -u nobody); gid=$(getent group nogroup | cut -d: -f3)
  chown -R "$uid:$gid" "$dir/home"
  echo "$user:{PLAIN}haslo:$uid:$gid::$dir/home" > "$dir/users"
  chmod 644 "$dir/users" "$dir/key.pem"
  cat > "$conf" <<EOF
protocols = imap
listen = 127.0.0.1
base_dir = $dir/base
state_dir = $dir/base
log_path = $dir/dovecot.log
ssl = required
ssl_cert = <$dir/cert.pem
ssl_key = <$dir/key.pem
auth_mechanisms = plain login
passdb {
  driver = passwd-file
  args = $dir/users
}
userdb {
  driver = passwd-file
  args = $dir/users
}
mail_location = maildir:~/Maildir
first_valid_uid = 1
service imap-login {
  inet_listener imap {
    port = 0
  }
  inet_listener imaps {
    port = $port
    ssl = yes
  }
}
EOF
  if [ -f /usr/share/dovecot/dh.pem ]; then echo "ssl_dh = </usr/share/dovecot/dh.pem" >> "$conf"; fi
  dovecot -c "$conf" </dev/null >/dev/null 2>&1
  ;;
deliver)
  doveadm -c "$conf" save -u "$user" < "$3"
  ;;
stop)
  doveadm -c "$conf" stop || true
  rm -f /usr/local/share/ca-certificates/etl-test-imap.crt
  update-ca-certificates --fresh >/dev/null 2>&1
  ;;
esac
