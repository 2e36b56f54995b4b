#!/usr/bin/env bash
# Starts (or restarts) a Dovecot IMAP server for the tests, with a config of its own:
# 127.0.0.1 only, plain IMAP on port 10143 and IMAPS on 10993 (self-signed certificate),
# plain-text login allowed, user testuser / testpass with a maildir under $DOVECOT_DIR.
# Run as root on Debian 12. Safe to run again.
set -euo pipefail
dir=${DOVECOT_DIR:-/var/lib/cyrino-dovecot}
conf=$dir/dovecot.conf

if ! command -v dovecot >/dev/null || ! dpkg -s dovecot-imapd >/dev/null 2>&1; then
    apt-cache show dovecot-imapd >/dev/null 2>&1 || apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y dovecot-imapd
fi
id vmail >/dev/null 2>&1 || useradd --system --no-create-home --shell /usr/sbin/nologin vmail

mkdir -p "$dir/mail" "$dir/run"
chmod 755 "$dir"
chown vmail:vmail "$dir/mail"
if [ ! -f "$dir/cert.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
        -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
fi
echo 'testuser:{PLAIN}testpass' > "$dir/users"
chown root:dovecot "$dir/users" "$dir/key.pem"
chmod 640 "$dir/users" "$dir/key.pem"

cat > "$conf" <<CONF
protocols = imap
listen = 127.0.0.1
base_dir = $dir/run
log_path = $dir/dovecot.log
ssl = yes
ssl_cert = <$dir/cert.pem
ssl_key = <$dir/key.pem
disable_plaintext_auth = no
auth_mechanisms = plain login
auth_failure_delay = 0
first_valid_uid = 1
mail_location = maildir:~/Maildir
passdb {
  driver = passwd-file
  args = scheme=PLAIN username_format=%u $dir/users
}
userdb {
  driver = static
  args = uid=vmail gid=vmail home=$dir/mail/%u
}
service anvil {
  unix_listener anvil-auth-penalty {
    mode = 0
  }
}
service imap-login {
  inet_listener imap {
    port = 10143
  }
  inet_listener imaps {
    port = 10993
    ssl = yes
  }
}
CONF

if [ -f "$dir/run/master.pid" ] && kill -0 "$(cat "$dir/run/master.pid")" 2>/dev/null; then
    dovecot -c "$conf" stop
    for i in $(seq 50); do [ -f "$dir/run/master.pid" ] || break; sleep 0.2; done
fi
dovecot -c "$conf"
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/10143) 2>/dev/null && exit 0; sleep 0.2; done
echo "dovecot did not start; see $dir/dovecot.log" >&2
exit 1
