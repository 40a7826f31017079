# Stand-in for the outside endpoints the page posts to (back office gateway, fund intimation, alert service):
# records each request it gets as one JSON line in the file given. Usage: receiver.py <port> <file>
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qsl


class Receiver(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()
        with open(sys.argv[2], "a") as log:
            log.write(json.dumps({"path": self.path, "form": dict(parse_qsl(body))}) + "\n")
        self.send_response(200)
        self.end_headers()
        self.wfile.write(b"OK")


HTTPServer(("127.0.0.1", int(sys.argv[1])), Receiver).serve_forever()
