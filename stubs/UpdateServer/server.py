#!/usr/bin/env python3
# Stand-in for the vendor's update and report server, which can't be had here. On 127.0.0.1:PORT it
# serves the update feed update.xml beside this file ("{site}" in it becomes http://127.0.0.1:PORT),
# one update package NAME.zip per folder NAME beside it (zipped at start), and keeps the file of
# every report POSTed to /report (multipart field "file") in REPORTS_DIR, answering 200.
# Usage: server.py [PORT] [REPORTS_DIR]
import datetime, email.parser, email.policy, io, os, sys, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

here = os.path.dirname(os.path.abspath(__file__))
port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
reports = sys.argv[2] if len(sys.argv) > 2 else os.path.join(here, "reports")
site = "http://127.0.0.1:%d" % port


def package(folder):
    data = io.BytesIO()
    with zipfile.ZipFile(data, "w", zipfile.ZIP_DEFLATED) as z:
        for name in sorted(os.listdir(folder)):
            z.write(os.path.join(folder, name), name)
    return data.getvalue()


packages = {"/%s.zip" % d: package(os.path.join(here, d)) for d in os.listdir(here)
            if os.path.isdir(os.path.join(here, d)) and not d.startswith("__")}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, code, body=b"", kind="text/plain"):
        self.send_response(code)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        # No kept-alive connections: once the server is stopped, clients are refused at once.
        self.send_header("Connection", "close")
        self.close_connection = True
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        if self.path == "/update.xml":
            with open(os.path.join(here, "update.xml"), encoding="utf-8") as f:
                self.answer(200, f.read().replace("{site}", site).encode(), "text/xml")
        elif self.path in packages:
            self.answer(200, packages[self.path], "application/zip")
        else:
            self.answer(404)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.path != "/report":
            return self.answer(404)
        head = "Content-Type: %s\r\n\r\n" % self.headers.get("Content-Type", "")
        form = email.parser.BytesParser(policy=email.policy.default).parsebytes(head.encode() + body)
        os.makedirs(reports, exist_ok=True)
        for part in form.iter_parts():
            if part.get_param("name", header="content-disposition") == "file":
                name = datetime.datetime.now().strftime("report-%Y%m%d-%H%M%S-%f.zip")
                with open(os.path.join(reports, name), "wb") as f:
                    f.write(part.get_payload(decode=True))
                self.log_message("report stored in %s", os.path.join(reports, name))
        self.answer(200, b"OK")


ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
