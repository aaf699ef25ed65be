#!/usr/bin/env python3
"""Stand-in for TheMovieDb's web API (version 3) and its image server, for runs and tests here.

Answers the calls that 008_GetMetaDataLib/src/TheMovieDb.cs makes - search/movie, search/tv,
search/person, movie/{id}, tv/{id}, tv/{id}/season/{s}/episode/{e} - and the cover images the
answers point at (/t/p/original/<file>), all computed from the request and data.json.
Binds to 127.0.0.1 only. Prints its base address as the first line of output, then serves until
killed or, when its standard input is a pipe, until that pipe closes.

  python3 stubs/TheMovieDb/tmdb_server.py [--port N] [--data FILE]

Point the settings at it: TmdbApiPath = http://127.0.0.1:N/3,
TmdbImagePath = http://127.0.0.1:N/t/p/original.
"""
import argparse
import hashlib
import json
import os
import re
import stat
import struct
import sys
import threading
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

NOT_FOUND = {"success": False, "status_code": 34,
             "status_message": "The resource you requested could not be found."}
NO_KEY = {"success": False, "status_code": 7,
          "status_message": "Invalid API key: You must be granted a valid key."}


def png(width, height, seed):
    """A PNG of a vertical gradient whose colours derive from the file name."""
    d = hashlib.md5(seed.encode()).digest()
    rows = bytearray()
    for y in range(height):
        f = y / max(1, height - 1)
        pixel = bytes(int(d[i] * (1 - f) + d[i + 3] * f) for i in range(3))
        rows += b"\0" + pixel * width

    def chunk(kind, body):
        return struct.pack(">I", len(body)) + kind + body + struct.pack(">I", zlib.crc32(kind + body))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(bytes(rows))) + chunk(b"IEND", b""))


class Api:
    def __init__(self, data):
        self.people = {p["id"]: p for p in data["people"]}
        self.movies = data["movies"]
        self.tv = data["tv"]
        self.images = {m["poster_path"] for m in self.movies + self.tv}
        self.images |= {s["poster_path"] for t in self.tv for s in t["seasons"]}

    def credits(self, item):
        cast = [dict(self.person(pid), character=role) for pid, role in item["cast"]]
        crew = [dict(self.person(pid), department=dep) for pid, dep in item["crew"]]
        return {"cast": cast, "crew": crew}

    def person(self, pid):
        p = self.people[pid]
        return {"id": pid, "name": p["name"], "profile_path": p["profile_path"]}

    @staticmethod
    def genres(names):
        return [{"id": int(hashlib.md5(n.encode()).hexdigest()[:4], 16), "name": n} for n in names]

    @staticmethod
    def videos(keys):
        return {"results": [{"site": "YouTube", "key": k, "type": "Trailer"} for k in keys]}

    @staticmethod
    def matches(name, query):
        return query.lower() in name.lower()

    def search(self, kind, q):
        query = q.get("query", [""])[0]
        if kind == "person":
            hits = [self.person(p) for p in self.people if self.matches(self.people[p]["name"], query)]
            return {"page": 1, "results": hits, "total_results": len(hits)}
        if kind == "movie":
            year = q.get("primary_release_year", [""])[0]
            hits = [{"id": m["id"], "title": m["title"], "release_date": m["release_date"],
                     "poster_path": m["poster_path"], "overview": m["overview"]}
                    for m in self.movies if self.matches(m["title"], query)
                    and m["release_date"].startswith(year)]
        elif kind == "tv":
            year = q.get("first_air_date_year", [""])[0]
            hits = [{"id": t["id"], "name": t["name"], "first_air_date": t["first_air_date"],
                     "poster_path": t["poster_path"], "overview": t["overview"]}
                    for t in self.tv if self.matches(t["name"], query)
                    and t["first_air_date"].startswith(year)]
        else:
            return None
        return {"page": 1, "results": hits, "total_results": len(hits)}

    def movie(self, mid):
        m = next((m for m in self.movies if str(m["id"]) == mid), None)
        if m is None:
            return None
        dates = [{"iso_3166_1": c, "release_dates": [{"type": 3, "certification": cert}]}
                 for c, cert in m["certifications"].items()]
        return {"id": m["id"], "title": m["title"], "overview": m["overview"],
                "release_date": m["release_date"], "runtime": m["runtime"],
                "vote_average": m["vote_average"], "poster_path": m["poster_path"],
                "genres": self.genres(m["genres"]), "credits": self.credits(m),
                "release_dates": {"results": dates}, "videos": self.videos(m["videos"])}

    def series(self, sid):
        t = next((t for t in self.tv if str(t["id"]) == sid), None)
        if t is None:
            return None, None
        ratings = [{"iso_3166_1": c, "rating": r} for c, r in t["ratings"].items()]
        return t, {"id": t["id"], "name": t["name"], "overview": t["overview"],
                   "first_air_date": t["first_air_date"], "vote_average": t["vote_average"],
                   "poster_path": t["poster_path"], "genres": self.genres(t["genres"]),
                   "seasons": t["seasons"], "content_ratings": {"results": ratings},
                   "videos": self.videos(t["videos"])}

    def episode(self, sid, season, number):
        t, _ = self.series(sid)
        e = next((e for e in t["episodes"] if str(e["season"]) == season
                  and str(e["episode"]) == number), None) if t else None
        if e is None:
            return None
        return {"id": t["id"] * 1000 + e["season"] * 100 + e["episode"], "name": e["name"],
                "overview": e["overview"], "air_date": e["air_date"], "vote_average": e["vote_average"],
                "season_number": e["season"], "episode_number": e["episode"],
                "credits": self.credits(e), "videos": self.videos(e["videos"])}

    def answer(self, path, q):
        path = re.sub(r"^/3(?=/)", "", path)
        m = re.fullmatch(r"/search/(\w+)", path)
        if m:
            return self.search(m.group(1), q)
        m = re.fullmatch(r"/movie/(\d+)", path)
        if m:
            return self.movie(m.group(1))
        m = re.fullmatch(r"/tv/(\d+)", path)
        if m:
            return self.series(m.group(1))[1]
        m = re.fullmatch(r"/tv/(\d+)/season/(\d+)/episode/(\d+)", path)
        if m:
            return self.episode(*m.groups())
        return None


def handler(api):
    class Handler(BaseHTTPRequestHandler):
        def do_GET(self):
            url = urlsplit(self.path)
            m = re.fullmatch(r"/t/p/original(/[^/]+\.png)", url.path)
            if m:
                if m.group(1) not in api.images:
                    return self.send(404, "application/json", json.dumps(NOT_FOUND).encode())
                return self.send(200, "image/png", png(240, 360, m.group(1)))
            q = parse_qs(url.query)
            if not q.get("api_key", [""])[0]:
                return self.send(401, "application/json", json.dumps(NO_KEY).encode())
            body = api.answer(url.path, q)
            code = 200 if body is not None else 404
            self.send(code, "application/json", json.dumps(body if body is not None else NOT_FOUND).encode())

        def send(self, code, kind, body):
            self.send_response(code)
            self.send_header("Content-Type", kind + ("; charset=utf-8" if "json" in kind else ""))
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

        def log_message(self, *args):
            pass
    return Handler


def main():
    args = argparse.ArgumentParser()
    args.add_argument("--port", type=int, default=0)
    args.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "data.json"))
    opts = args.parse_args()
    with open(opts.data, encoding="utf-8") as f:
        api = Api(json.load(f))
    server = ThreadingHTTPServer(("127.0.0.1", opts.port), handler(api))
    print("http://127.0.0.1:%d" % server.server_address[1], flush=True)

    def watch_stdin():
        sys.stdin.read()
        server.shutdown()
    if stat.S_ISFIFO(os.fstat(0).st_mode):
        threading.Thread(target=watch_stdin, daemon=True).start()
    server.serve_forever()


if __name__ == "__main__":
    main()
