#!/usr/bin/env python3
"""Stand-in for the program's version and music servers (Python 3 standard library only), on 127.0.0.1:18520
or the port given as the first argument. It answers only what the program asks:
  GET /version                     the JSON in version.json beside this file, read at each request
  GET /search?source=&keyword=     the catalog songs whose name, artist or album holds the keyword
  GET /audio/<id>/<quality>.wav    the song as a silent WAV of the catalog length, if it has that quality
  GET /lrc/<id>.lrc                the song's lyric from the catalog
  GET /pic/<id>.png                a cover picture, one colour a song
"""
import json
import os
import struct
import sys
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

HERE = os.path.dirname(os.path.abspath(__file__))
QUALITIES = ["128", "192", "320", "flac"]


def load(name):
    with open(os.path.join(HERE, name), encoding="utf-8") as f:
        return json.load(f)


def song_json(song, source):
    sid = song["SongId"]
    out = {k: song[k] for k in ("SongId", "SongName", "ArtistName", "AlbumName", "AlbumId", "MvUrl")}
    out.update(Type=source, Length="%02d:%02d" % divmod(song["Seconds"], 60), PicUrl="pic/%s.png" % sid,
               LrcUrl="lrc/%s.lrc" % sid if song["Lyric"] else "")
    for q in QUALITIES:
        out["Url" + q] = "audio/%s/%s.wav" % (sid, q) if q in song["Qualities"] else ""
    return out


def wav(seconds, rate=8000):
    data = b"\x80" * (rate * seconds)  # 8-bit mono silence
    fmt = struct.pack("<IHHIIHH", 16, 1, 1, rate, rate, 1, 8)
    return b"RIFF" + struct.pack("<I", 36 + len(data)) + b"WAVEfmt " + fmt + b"data" + struct.pack("<I", len(data)) + data


def png(sid, size=64):
    rgb = bytes(((sid * 70) % 256, (sid * 130) % 256, 200))
    rows = b"".join(b"\0" + rgb * size for _ in range(size))
    chunk = lambda kind, data: struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    header = struct.pack(">IIBBBBB", size, size, 8, 2, 0, 0, 0)
    return b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", header) + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b"")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        parts = url.path.strip("/").split("/")
        songs = {s["SongId"]: s for s in load("catalog.json")}
        name = os.path.splitext(parts[-1])[0]
        song = songs.get(parts[1] if len(parts) == 3 else name)
        if parts == ["version"]:
            self.reply(json.dumps(load("version.json"), ensure_ascii=False).encode(), "application/json")
        elif parts == ["search"]:
            query = parse_qs(url.query)
            keyword = query.get("keyword", [""])[0].lower()
            found = [song_json(s, query.get("source", [""])[0]) for s in songs.values()
                     if keyword and any(keyword in s[k].lower() for k in ("SongName", "ArtistName", "AlbumName"))]
            self.reply(json.dumps(found, ensure_ascii=False).encode(), "application/json")
        elif parts[0] == "audio" and len(parts) == 3 and song and name in song["Qualities"]:
            self.reply(wav(song["Seconds"]), "audio/wav")
        elif parts[0] == "lrc" and len(parts) == 2 and song and song["Lyric"]:
            self.reply(song["Lyric"].encode(), "text/plain; charset=utf-8")
        elif parts[0] == "pic" and len(parts) == 2 and song:
            self.reply(png(int(song["SongId"])), "image/png")
        else:
            self.send_error(404)

    def reply(self, body, kind):
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 18520), Handler).serve_forever()
