#!/usr/bin/env bash
# Starts (or restarts) an FTP server for the tests, pyftpdlib from Debian's python3-pyftpdlib, on
# 127.0.0.1:2121, passive ports 30000-30009, user ftpuser / ftppass with write access to $FTP_DIR;
# and a virtual X display :99 (Xvfb), since FTPManagerBLL.PublishFile pumps the Windows Forms message
# loop, which Mono runs only with a display. Run as root on Debian 12. Safe to run again.
set -eu
dir=${FTP_DIR:-/tmp/cyrino-ftp}
pidfile=/tmp/cyrino-ftp.pid
need=""
for p in python3-pyftpdlib xvfb; do dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"; done
if [ -n "$need" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need
fi
if ! { [ -f /tmp/.X99-lock ] && kill -0 $(cat /tmp/.X99-lock) 2>/dev/null; }; then
    rm -f /tmp/.X99-lock /tmp/.X11-unix/X99
    nohup Xvfb :99 -nolisten tcp -screen 0 640x480x24 >/tmp/cyrino-xvfb.log 2>&1 &
fi
mkdir -p "$dir"

# A rename of a missing file is answered with RFC 959's text for 550: the .NET FTP client's error
# message carries it and FTPManagerBLL looks for "File unavailable"; Mono's carries the server's text.
server='
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

class Handler(FTPHandler):
    def ftp_RNFR(self, path):
        if not self.fs.lexists(path):
            self.respond("550 Requested action not taken. File unavailable (e.g., file not found, no access).")
            return
        return FTPHandler.ftp_RNFR(self, path)

auth = DummyAuthorizer()
auth.add_user("ftpuser", "ftppass", sys.argv[1], perm="elradfmwMT")
Handler.authorizer = auth
Handler.passive_ports = range(30000, 30010)
FTPServer(("127.0.0.1", 2121), Handler).serve_forever()
'
if [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null; then
    for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/2121) 2>/dev/null || break; sleep 0.1; done
fi
nohup /usr/bin/python3 -c "$server" "$dir" >/tmp/cyrino-ftp.log 2>&1 &
echo $! > "$pidfile"
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/2121) 2>/dev/null && exit 0; sleep 0.1; done
echo "FTP server did not start; see /tmp/cyrino-ftp.log" >&2
exit 1
