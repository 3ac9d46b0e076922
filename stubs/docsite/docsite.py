#!/usr/bin/env python3
"""Stand-in for the two DokuWiki documentation sites that frmHelp reads and shows
(doc.helpsite-se.example and doc.helpsite-com.example), which can't be reached here.

It listens on 127.0.0.1 at the port given on its command line and answers proxy-style requests
(GET http://host/doku.php?id=... as sent through http_proxy=http://127.0.0.1:PORT) from the page
files under pages/<host>/, laid out as DokuWiki keeps them: one text file a page, an id's colons
as folders, a namespace's start page in its "start" file. For doku.php?id=X it returns page X
(a namespace: its start page) and an index of every page and namespace below X, one
<li class="levelN"> entry each, titled with the page's first heading. An unknown id gives 404.
"""
import html
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PAGES = os.path.join(os.path.dirname(os.path.abspath(__file__)), "pages")


def read(path):
    """A page file's text, or "" where there is none."""
    if not os.path.isfile(path):
        return ""
    with open(path, encoding="utf-8") as page:
        return page.read()


def heading(text, fallback):
    """The first heading of a page's text ("====== Title ======"), else the fallback."""
    for line in text.splitlines():
        match = re.match(r"\s*=+\s*(.*?)\s*=+\s*$", line)
        if match:
            return match.group(1)
    return fallback


def entry(level, node, pid, title):
    return ('<li class="level%d%s"><div class="li"><a href="/doku.php?id=%s" class="wikilink1">%s</a></div></li>'
            % (level, " node" if node else "", pid, html.escape(title)))


def index(folder, ns, level):
    """Depth-first entries below a namespace folder, in file order."""
    entries = []
    for name in sorted(os.listdir(folder)):
        path = os.path.join(folder, name)
        if os.path.isdir(path):
            entries.append(entry(level, True, ns + name, heading(read(os.path.join(path, "start.txt")), name)))
            entries += index(path, ns + name + ":", level + 1)
        elif name.endswith(".txt") and name != "start.txt":
            entries.append(entry(level, False, ns + name[:-4], heading(read(path), ns + name[:-4])))
    return entries


def render(host, pid):
    """The page for an id, or None when the site or page does not exist."""
    parts = [part for part in pid.lower().split(":") if part]
    if not all(re.fullmatch(r"[\w-]+", part) for part in parts):
        return None
    path = os.path.join(PAGES, host, *parts)
    if os.path.isdir(path):
        entries = index(path, "".join(part + ":" for part in parts), 1)
        path = os.path.join(path, "start")
    elif os.path.isfile(path + ".txt"):
        entries = []
    else:
        return None
    return ('<!DOCTYPE html>\n<html><head><meta charset="utf-8"></head><body>\n<pre>%s</pre>\n<ul>\n%s\n</ul>\n</body></html>\n'
            % (html.escape(read(path + ".txt")), "\n".join(entries)))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        host = url.hostname or (self.headers.get("Host") or "").split(":")[0]
        pid = parse_qs(url.query).get("id", [""])[0]
        page = render(host, pid) if url.path == "/doku.php" and host else None
        body = (page or "<html><body>This topic does not exist.</body></html>").encode("utf-8")
        self.send_response(200 if page else 404)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
