#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, which cannot run here: a small TDS server on 127.0.0.1:1433.

Each database named at login (pathnet, pathnet_ca) is one SQLite file in the data folder; a new
file is created from <schema folder>/<name>.sql when that file exists. It serves Mono's
System.Data.SqlClient and FreeTDS's ODBC driver: PRELOGIN without encryption, LOGIN7 for any user,
SQL batches, RPC sp_executesql with named parameters, transaction begin/commit/rollback, results as
COLMETADATA/ROW/DONE and SQLite errors as ERROR tokens. The T-SQL the project sends is run by
SQLite after small rewrites: convert(datetime, x, 120), '+' next to a string literal as '||',
getdate(); SET options are accepted and ignored.

Usage: tds.py DATA_FOLDER [SCHEMA_FOLDER] [PORT]
"""
import datetime
import os
import re
import socketserver
import sqlite3
import struct
import sys
import threading

DATA = sys.argv[1]
SCHEMA = sys.argv[2] if len(sys.argv) > 2 else None
PORT = int(sys.argv[3]) if len(sys.argv) > 3 else 1433
PACKET = 4096
COLLATION = b'\x09\x04\xd0\x00\x34'
LITERAL = re.compile(r"('(?:[^']|'')*')")
create_lock = threading.Lock()
spids = iter(range(51, 1 << 15))


def getdate():
    return datetime.datetime.now().strftime('%Y-%m-%d %H:%M:%S')


def convert(kind, value, style=None):
    """convert(type, value[, style]); a datetime comes back as yyyy-MM-dd HH:mm:ss text."""
    if value is None:
        return None
    kind = kind.lower()
    if kind.startswith('datetime'):
        text = str(value).replace('T', ' ')
        try:
            return datetime.datetime.fromisoformat(text[:19]).strftime('%Y-%m-%d %H:%M:%S')
        except ValueError:
            return text
    return str(value)


def open_db(name):
    path = os.path.join(DATA, name + '.db')
    with create_lock:
        new = not os.path.exists(path)
        db = sqlite3.connect(path, isolation_level=None, check_same_thread=False, timeout=30)
        if new:
            db.execute('PRAGMA journal_mode=WAL')
            schema = os.path.join(SCHEMA or '', name + '.sql')
            if SCHEMA and os.path.exists(schema):
                with open(schema, encoding='utf-8') as f:
                    db.executescript(f.read())
    db.create_function('getdate', 0, getdate)
    db.create_function('convert', 2, convert)
    db.create_function('convert', 3, convert)
    return db


def translate(sql):
    """Splits a T-SQL batch into SQLite statements, rewriting only outside string literals."""
    parts = LITERAL.split(sql)
    for i in range(0, len(parts), 2):
        code = re.sub(r'(?i)\bconvert\s*\(\s*(\w+)\s*,', r"convert('\1',", parts[i])
        if i + 1 < len(parts):
            code = re.sub(r'\+\s*$', '|| ', code)
        if i > 0:
            code = re.sub(r'^\s*\+', ' ||', code)
        parts[i] = code.replace(';', '\0')
    return [s for s in ''.join(parts).split('\0') if s.strip()]


def bvarchar(text):
    data = text.encode('utf-16le')
    return struct.pack('<B', len(data) // 2) + data


def usvarchar(text):
    data = text.encode('utf-16le')
    return struct.pack('<H', len(data) // 2) + data


def envchange(kind, new, old):
    body = struct.pack('<B', kind) + new + old
    return b'\xe3' + struct.pack('<H', len(body)) + body


class Reader:
    def __init__(self, data):
        self.data, self.pos = data, 0

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, fmt):
        value = struct.unpack_from('<' + fmt, self.data, self.pos)
        self.pos += struct.calcsize('<' + fmt)
        return value[0] if len(value) == 1 else value

    def skip_headers(self):
        length = self.unpack('I')
        self.pos += length - 4

    def plp(self):
        total = self.unpack('Q')
        if total == 0xFFFFFFFFFFFFFFFF:
            return None
        out = b''
        while True:
            n = self.unpack('I')
            if n == 0:
                return out
            out += self.take(n)

    def param(self):
        """Reads one RPC parameter: its name and its value as a Python value."""
        name = self.take(self.unpack('B') * 2).decode('utf-16le')
        self.unpack('B')
        kind = self.unpack('B')
        if kind in (0x26, 0x68, 0x6D):
            self.unpack('B')
            raw = self.take(self.unpack('B'))
            if not raw:
                return name, None
            if kind == 0x6D:
                return name, struct.unpack('<d' if len(raw) == 8 else '<f', raw)[0]
            return name, int.from_bytes(raw, 'little', signed=True)
        if kind in (0xA7, 0xAF, 0xE7, 0xEF, 0xA5, 0xAD):
            maxlen = self.unpack('H')
            if kind not in (0xA5, 0xAD):
                self.take(5)
            if maxlen == 0xFFFF:
                raw = self.plp()
            else:
                n = self.unpack('H')
                raw = None if n == 0xFFFF else self.take(n)
        elif kind in (0x22, 0x23, 0x63):
            self.unpack('I')
            if kind != 0x22:
                self.take(5)
            n = self.unpack('I')
            raw = None if n == 0xFFFFFFFF else self.take(n)
        else:
            raise ValueError('unsupported parameter type 0x%02x' % kind)
        if raw is None or kind in (0xA5, 0xAD, 0x22):
            return name, raw
        return name, raw.decode('utf-16le' if kind in (0xE7, 0xEF, 0x63) else 'cp936')


def column(values):
    """Chooses the TDS type for a result column from its values."""
    present = [v for v in values if v is not None]
    if present and all(isinstance(v, int) for v in present):
        return 'int'
    if present and all(isinstance(v, (int, float)) for v in present):
        return 'float'
    if present and all(isinstance(v, bytes) for v in present):
        return 'binary'
    if any(len(str(v)) > 4000 for v in present):
        return 'ntext'
    return 'nvarchar'


def plp(data):
    if data is None:
        return struct.pack('<Q', 0xFFFFFFFFFFFFFFFF)
    return struct.pack('<Q', len(data)) + (struct.pack('<I', len(data)) + data if data else b'') + b'\0\0\0\0'


def value(kind, v):
    if kind == 'int':
        return b'\0' if v is None else b'\x08' + struct.pack('<q', v)
    if kind == 'float':
        return b'\0' if v is None else b'\x08' + struct.pack('<d', float(v))
    if kind == 'binary':
        return plp(v)
    text = None if v is None else (v.hex() if isinstance(v, bytes) else str(v)).encode('utf-16le')
    if kind == 'ntext':
        return plp(text)
    return b'\xff\xff' if text is None else struct.pack('<H', len(text)) + text


class Handler(socketserver.BaseRequestHandler):
    def setup(self):
        self.db, self.dbname, self.version, self.spid = None, None, 0x74000004, next(spids)
        self.transaction = 0

    def read_message(self):
        ptype, data = None, b''
        while True:
            header = self.recv(8)
            if header is None:
                return None, None
            ptype, status, length = struct.unpack('>BBH', header[:4])
            data += self.recv(length - 8) or b''
            if status & 1:
                return ptype, data

    def recv(self, n):
        data = b''
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, payload, ptype=4):
        size = PACKET - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b'']
        for n, chunk in enumerate(chunks):
            last = n == len(chunks) - 1
            self.request.sendall(struct.pack('>BBHHBB', ptype, 1 if last else 0, len(chunk) + 8, self.spid, (n + 1) % 256, 0) + chunk)

    def done(self, status, count, token=0xFD, curcmd=0):
        return struct.pack('<BHH', token, status, curcmd) + struct.pack('<Q' if self.version >= 0x72000000 else '<I', count)

    def error(self, message):
        body = struct.pack('<iBB', 50000, 1, 16) + usvarchar(message) + bvarchar('tds') + bvarchar('')
        body += struct.pack('<i' if self.version >= 0x72000000 else '<H', 1)
        return b'\xaa' + struct.pack('<H', len(body)) + body

    def handle(self):
        handlers = {0x12: self.prelogin, 0x10: self.login, 0x01: self.batch, 0x03: self.rpc, 0x0E: self.tm,
                    0x06: lambda data: self.send(self.done(0x20, 0))}
        while True:
            ptype, data = self.read_message()
            if ptype is None:
                break
            handlers.get(ptype, lambda data: self.send(self.error('unsupported request') + self.done(2, 0)))(data)
        if self.db:
            self.db.close()

    def prelogin(self, data):
        options = [(0, b'\x0f\x00\x07\xd0\x00\x00'), (1, b'\x02'), (2, b'\x00'), (4, b'\x00')]
        offset, head, body = 5 * len(options) + 1, b'', b''
        for token, item in options:
            head += struct.pack('>BHH', token, offset + len(body), len(item))
            body += item
        self.send(head + b'\xff' + body)

    def login(self, data):
        self.version, packet = struct.unpack_from('<II', data, 4)
        offset, length = struct.unpack_from('<HH', data, 68)
        name = data[offset:offset + 2 * length].decode('utf-16le')
        self.dbname = re.sub(r'\W', '', name or 'pathnet')
        self.db = open_db(self.dbname)
        ack = struct.pack('<B', 1) + struct.pack('>I', self.version) + bvarchar('Microsoft SQL Server') + b'\x0f\x00\x07\xd0'
        self.send(envchange(1, bvarchar(self.dbname), bvarchar('master'))
                  + envchange(7, b'\x05' + COLLATION, b'\x00')
                  + envchange(4, bvarchar(str(PACKET)), bvarchar(str(packet)))
                  + b'\xad' + struct.pack('<H', len(ack)) + ack + self.done(0, 0))

    def batch(self, data):
        reader = Reader(data)
        if self.version >= 0x72000000:
            reader.skip_headers()
        self.send(self.execute(data[reader.pos:].decode('utf-16le'), {}, 0xFD))

    def rpc(self, data):
        reader = Reader(data)
        if self.version >= 0x72000000:
            reader.skip_headers()
        length = reader.unpack('H')
        proc = reader.unpack('H') if length == 0xFFFF else reader.take(length * 2).decode('utf-16le')
        reader.unpack('H')
        if proc not in (10, 'sp_executesql'):
            return self.send(self.error('unsupported procedure %s' % proc) + self.done(2, 0, 0xFE))
        try:
            params = [reader.param() for _ in iter(lambda: reader.pos < len(data), False)]
        except (ValueError, struct.error) as e:
            return self.send(self.error(str(e)) + self.done(2, 0, 0xFE))
        args = {name.lstrip('@'): v for name, v in params[2:]}
        tokens = self.execute(params[0][1], args, 0xFF)
        self.send(tokens + b'\x79' + struct.pack('<i', 0) + self.done(0, 0, 0xFE))

    def tm(self, data):
        reader = Reader(data)
        if self.version >= 0x72000000:
            reader.skip_headers()
        request = reader.unpack('H')
        descriptor = struct.pack('<Q', self.transaction)
        try:
            if request == 5:
                self.db.execute('BEGIN')
                self.transaction += 1
                change = envchange(8, b'\x08' + struct.pack('<Q', self.transaction), b'\x00')
            else:
                self.db.execute('COMMIT' if request == 7 else 'ROLLBACK')
                change = envchange(9 if request == 7 else 10, b'\x00', b'\x08' + descriptor)
        except sqlite3.Error as e:
            return self.send(self.error(str(e)) + self.done(2, 0))
        self.send(change + self.done(0, 0))

    def execute(self, sql, args, donetoken):
        """Runs each statement; returns result sets and DONE tokens, stopping at an error."""
        out = b''
        statements = translate(sql)
        for n, statement in enumerate(statements):
            more = 1 if n < len(statements) - 1 else 0
            if re.match(r'(?i)\s*set\s', statement):
                out += self.done(more, 0, donetoken)
                continue
            try:
                cursor = self.db.execute(statement, args)
                rows = cursor.fetchall()
            except sqlite3.Error as e:
                return out + self.error(str(e)) + self.done(2, 0, donetoken)
            if cursor.description is None:
                out += self.done(more | (0x10 if cursor.rowcount >= 0 else 0), max(cursor.rowcount, 0), donetoken, 0xC5)
                continue
            kinds = [column([row[i] for row in rows]) for i in range(len(cursor.description))]
            out += self.metadata(cursor.description, kinds)
            for row in rows:
                out += b'\xd1' + b''.join(value(k, v) for k, v in zip(kinds, row))
            out += self.done(more | 0x10, len(rows), donetoken, 0xC1)
        return out or self.done(0, 0, donetoken)

    def metadata(self, description, kinds):
        out = b'\x81' + struct.pack('<H', len(description))
        types = {'int': b'\x26\x08', 'float': b'\x6d\x08', 'binary': b'\xa5\xff\xff',
                 'ntext': b'\xe7\xff\xff' + COLLATION, 'nvarchar': b'\xe7\x40\x1f' + COLLATION}
        for (name, *_), kind in zip(description, kinds):
            out += struct.pack('<IH' if self.version >= 0x72000000 else '<HH', 0, 1) + types[kind] + bvarchar(name)
        return out


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == '__main__':
    os.makedirs(DATA, exist_ok=True)
    Server(('127.0.0.1', PORT), Handler).serve_forever()
