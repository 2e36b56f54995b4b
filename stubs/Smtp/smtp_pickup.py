#!/usr/bin/env python3
# SMTP server for the tests and the example. Mono's SmtpClient ignores deliveryMethod=
# "SpecifiedPickupDirectory" and always sends to <network host port>, so this takes the mail on
# 127.0.0.1 with Debian's aiosmtpd and writes each message to FOLDER/<guid>.eml with X-Sender and
# X-Receiver lines first, as the .NET pickup-directory writer does (so BCC recipients are kept).
# Usage: smtp_pickup.py PORT FOLDER
import os, sys, threading, uuid
from aiosmtpd.controller import Controller

folder = sys.argv[2]


class Pickup:
    async def handle_DATA(self, server, session, envelope):
        head = "X-Sender: %s\r\n" % envelope.mail_from + "".join("X-Receiver: %s\r\n" % r for r in envelope.rcpt_tos)
        name = os.path.join(folder, str(uuid.uuid4()) + ".eml")
        with open(name + ".tmp", "wb") as f:
            f.write(head.encode() + envelope.original_content)
        os.replace(name + ".tmp", name)
        return "250 OK"


os.makedirs(folder, exist_ok=True)
Controller(Pickup(), hostname="127.0.0.1", port=int(sys.argv[1])).start()
threading.Event().wait()
