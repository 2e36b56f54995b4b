#!/usr/bin/env bash
# Starts the SMTP pickup server (Debian's aiosmtpd) on 127.0.0.1:2525; it writes each message to
# /tmp/cyrino-tests/mail as an .eml file.
set -eu
cd "$(dirname "$0")/.."
if ! (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; then
    nohup /usr/bin/python3 stubs/Smtp/smtp_pickup.py 2525 /tmp/cyrino-tests/mail >/tmp/smtp_pickup.log 2>&1 &
    for i in $(seq 1 50); do (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null && break; sleep 0.1; done
fi
