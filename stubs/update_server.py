#!/usr/bin/env python3
"""Stand-in for the update server that Form1.CheckForApplicationUpdates asks (UPDATE_CHECKER_URL),
which can't be had here. The program reaches it through http_proxy, so the request line holds the
full URL; it is answered by its path and query alone.

Usage: update_server.py PORT APP_NAME LATEST_VERSION BUILD_DATE URL
GET /app_updates.php?app_name=APP_NAME gets the appdata XML built from these values; any other
path or app name gets 404."""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import escape

port, app_name, latest_version, build_date, url = sys.argv[1:6]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        request = urlsplit(self.path)
        if request.path != "/app_updates.php" or parse_qs(request.query).get("app_name") != [app_name]:
            self.send_error(404)
            return
        body = ("<appdata><latest_version>%s</latest_version><build_date>%s</build_date><url>%s</url></appdata>"
                % (escape(latest_version), escape(build_date), escape(url))).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/xml")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(port)), Handler).serve_forever()
