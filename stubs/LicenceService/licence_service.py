#!/usr/bin/env python3
# Stand-in for the licence web service's server (the LicenceSoap contract in src/LTLicenceService):
# an HTTP listener on 127.0.0.1 that answers every POST, whatever its SOAP action, with a SOAP 1.1
# fault. It always refuses: it never returns a licence or integration rules.
# Usage: python3 licence_service.py [port]   (default 18080)
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

FAULT = ('<?xml version="1.0" encoding="utf-8"?>'
         '<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>'
         '<soap:Fault><faultcode>soap:Server</faultcode>'
         '<faultstring>Licence service stand-in: request refused</faultstring>'
         '</soap:Fault></soap:Body></soap:Envelope>').encode('utf-8')


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        self.rfile.read(int(self.headers.get('Content-Length') or 0))
        self.send_response(500)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(FAULT)))
        self.end_headers()
        self.wfile.write(FAULT)

    def log_message(self, format, *args):
        sys.stderr.write('licence_service: %s %s\n' % (self.headers.get('SOAPAction', ''), format % args))


if __name__ == '__main__':
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 18080
    ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
