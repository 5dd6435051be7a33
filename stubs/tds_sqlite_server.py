#!/usr/bin/env python3
"""SQL Server stand-in (not SQL Server) for this library's tests and example.

It speaks the part of TDS 7.4 (MS-TDS) that Mono's System.Data.SqlClient uses for the backup and
restore jobs: PRELOGIN (no encryption), LOGIN7, SQL batches with their result sets, and bulk load
(SqlBulkCopy). Each database (the connection string's Initial Catalog) is a folder under FOLDER;
each schema is one SQLite file in it (dbo.sqlite, ...), attached under the schema's name, so that
[schema].[table] names work. The SQL itself is SQLite's. The column types sent back are read from
the SQL Server types the tables were declared with: tinyint, smallint, int, bigint, bit, real,
float, datetime, decimal(p,s), numeric(p,s), nvarchar(n), nchar(n), varchar(n), char(n),
varbinary(n), binary(n); other columns are typed from their values.

Usage: python3 tds_sqlite_server.py PORT FOLDER   (PORT 0 takes a free port; the port is printed)
"""
import datetime
import decimal
import glob
import os
import re
import socketserver
import sqlite3
import struct
import sys

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
COLLATION_NAME = 'SQL_Latin1_General_CP1_CI_AS'
PACKET_SIZE = 4096
EPOCH = datetime.datetime(1900, 1, 1)
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20

# declared type: (fixed TDS type, nullable TDS type, size)
FIXED = {'tinyint': (0x30, 0x26, 1), 'smallint': (0x34, 0x26, 2), 'int': (0x38, 0x26, 4),
         'bigint': (0x7F, 0x26, 8), 'bit': (0x32, 0x68, 1), 'real': (0x3B, 0x6D, 4),
         'float': (0x3E, 0x6D, 8), 'datetime': (0x3D, 0x6F, 8)}
VARLEN = {'nvarchar': 0xE7, 'nchar': 0xEF, 'varchar': 0xA7, 'char': 0xAF, 'varbinary': 0xA5, 'binary': 0xAD}
ALIASES = {'integer': 'int', 'numeric': 'decimal'}
FIXED_SIZES = {fixed: size for fixed, _, size in FIXED.values()}
BYTELEN_TYPES = (0x26, 0x68, 0x6D, 0x6F)
DECIMAL_TYPES = (0x6A, 0x6C)
STRING_TYPES = (0xE7, 0xEF, 0xA7, 0xAF)
BINARY_TYPES = (0xA5, 0xAD)

SPLIT = re.compile(r"'(?:[^']|'')*'|\[(?:[^\]]|\]\])*\]|(;)|\b(SET\s+\w+\s+(?:ON|OFF))\b|\b(EXEC(?:UTE)?)\b", re.I)
NAME_PART = re.compile(r'\[((?:[^\]]|\]\])*)\]|([^.\s]+)')
IDENTIFIER = r'(?:\[(?:[^\]]|\]\])*\]|\w+)'
FROM = re.compile(r'\bFROM\s+(%s(?:\s*\.\s*%s)?)' % (IDENTIFIER, IDENTIFIER), re.I)


class SqlError(Exception):
    pass


class Column:
    def __init__(self, name, kind, size=0, precision=0, scale=0, nullable=True, identity=False):
        self.name, self.kind, self.size = name, kind, size
        self.precision, self.scale = precision, scale
        self.nullable, self.identity = nullable, identity


def declared_column(name, decl, notnull, pk):
    m = re.match(r'\s*(\w+)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?', decl or '')
    kind = ALIASES.get(m.group(1).lower(), m.group(1).lower()) if m else None
    if kind not in FIXED and kind not in VARLEN and kind != 'decimal':
        return None
    size = int(m.group(2) or 1)
    precision = int(m.group(2) or 18)
    return Column(name, kind, size, precision, int(m.group(3) or 0), not notnull and not pk,
                  'identity' in decl.lower())


def inferred_column(name, values):
    values = [v for v in values if v is not None]
    if all(isinstance(v, int) for v in values):
        return Column(name, 'int' if all(-2 ** 31 <= v < 2 ** 31 for v in values) else 'bigint')
    if all(isinstance(v, (int, float)) for v in values):
        return Column(name, 'float')
    if all(isinstance(v, bytes) for v in values):
        return Column(name, 'varbinary', min(max(len(v) for v in values), 8000))
    return Column(name, 'nvarchar', 4000)


def split_name(text):
    return [a.replace(']]', ']') if a else b for a, b in NAME_PART.findall(text)]


def quote(name):
    return '"' + name.replace('"', '""') + '"'


def bvarchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def usvarchar(text):
    return struct.pack('<H', len(text)) + text.encode('utf-16-le')


def done(status, count=0, curcmd=0):
    return struct.pack('<BHHQ', 0xFD, status, curcmd, count)


def error_token(message, number=50000):
    body = (struct.pack('<iBB', number, 1, 16) + usvarchar(message) + bvarchar('tds_sqlite_server')
            + bvarchar('') + struct.pack('<i', 1))
    return b'\xAA' + struct.pack('<H', len(body)) + body


def to_decimal(value, scale):
    d = decimal.Decimal(repr(value) if isinstance(value, float) else str(value))
    return d.quantize(decimal.Decimal(1).scaleb(-scale))


def pack_datetime(value):
    if isinstance(value, str):
        value = datetime.datetime.fromisoformat(value)
    delta = value - EPOCH
    ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
    return struct.pack('<iI', delta.days + ticks // 25920000, ticks % 25920000)


def unpack_datetime(data):
    days, ticks = struct.unpack('<iI', data)
    value = EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
    return value.isoformat(sep=' ', timespec='milliseconds')


def column_metadata(columns):
    out = bytearray(b'\x81' + struct.pack('<H', len(columns)))
    for c in columns:
        flags = (0x01 if c.nullable else 0) | (0x10 if c.identity else 0x08)
        out += struct.pack('<IH', 0, flags)
        if c.kind in FIXED:
            fixed, nullable, size = FIXED[c.kind]
            out += bytes([nullable, size]) if c.nullable else bytes([fixed])
        elif c.kind == 'decimal':
            out += bytes([0x6A, 17, c.precision, c.scale])
        else:
            out += bytes([VARLEN[c.kind]]) + struct.pack('<H', c.size * 2 if c.kind in ('nvarchar', 'nchar') else c.size)
            out += b'' if c.kind in ('varbinary', 'binary') else COLLATION
        out += bvarchar(c.name)
    return bytes(out)


def encode_value(c, value):
    if c.kind in FIXED:
        size = FIXED[c.kind][2]
        if value is None:
            return b'\x00'
        if c.kind == 'datetime':
            data = pack_datetime(value)
        elif c.kind in ('real', 'float'):
            data = struct.pack('<f' if size == 4 else '<d', float(value))
        else:
            data = int(value).to_bytes(size, 'little', signed=c.kind != 'tinyint')
        return bytes([size]) + data if c.nullable else data
    if c.kind == 'decimal':
        if value is None:
            return b'\x00'
        d = to_decimal(value, c.scale)
        return bytes([17, 0 if d < 0 else 1]) + int(abs(d).scaleb(c.scale)).to_bytes(16, 'little')
    if value is None:
        return b'\xff\xff'
    if c.kind in ('varbinary', 'binary'):
        data = value if isinstance(value, bytes) else str(value).encode('utf-8')
    else:
        data = str(value).encode('utf-16-le' if c.kind in ('nvarchar', 'nchar') else 'cp1252', 'replace')
    return struct.pack('<H', len(data)) + data


def read_type_info(data, pos):
    t = data[pos]
    pos += 1
    if t in FIXED_SIZES:
        return (t, FIXED_SIZES[t], 0), pos
    if t in BYTELEN_TYPES:
        return (t, data[pos], 0), pos + 1
    if t in DECIMAL_TYPES:
        return (t, data[pos + 1], data[pos + 2]), pos + 3
    if t in STRING_TYPES:
        return (t, 0, 0), pos + 7
    if t in BINARY_TYPES:
        return (t, 0, 0), pos + 2
    raise SqlError('bulk load: TDS type 0x%02X is not supported by the stand-in' % t)


def read_value(info, data, pos):
    t, size, scale = info
    if t in FIXED_SIZES:
        raw, pos = data[pos:pos + size], pos + size
    elif t in STRING_TYPES or t in BINARY_TYPES:
        n = struct.unpack_from('<H', data, pos)[0]
        if n == 0xFFFF:
            return None, pos + 2
        raw, pos = data[pos + 2:pos + 2 + n], pos + 2 + n
        if t in BINARY_TYPES:
            return bytes(raw), pos
        return raw.decode('utf-16-le' if t in (0xE7, 0xEF) else 'cp1252'), pos
    else:
        n = data[pos]
        raw, pos = data[pos + 1:pos + 1 + n], pos + 1 + n
        if n == 0:
            return None, pos
    if t in DECIMAL_TYPES:
        d = decimal.Decimal(int.from_bytes(raw[1:], 'little')).scaleb(-scale)
        return str(d if raw[0] else -d), pos
    if t in (0x3D, 0x6F):
        return unpack_datetime(raw), pos
    if t in (0x3B, 0x3E, 0x6D):
        return struct.unpack('<f' if len(raw) == 4 else '<d', raw)[0], pos
    return int.from_bytes(raw, 'little', signed=t != 0x30 and len(raw) > 1), pos


def split_batch(sql):
    parts, start = [], 0
    for m in SPLIT.finditer(sql):
        if m.group(1):
            parts.append(sql[start:m.start()])
            start = m.end()
        elif m.group(2):
            parts += [sql[start:m.start()], m.group(2)]
            start = m.end()
        elif m.group(3):
            parts.append(sql[start:m.start()])
            start = m.start()
    parts.append(sql[start:])
    return [p.strip() for p in parts if p.strip()]


class Session(socketserver.BaseRequestHandler):
    def handle(self):
        self.db, self.fmtonly, self.bulk_table = None, False, None
        while True:
            message = self.read_message()
            if message is None:
                return
            kind, data = message
            try:
                if kind == 0x12:
                    self.send(self.prelogin())
                elif kind == 0x10:
                    self.send(self.login(data))
                elif kind == 0x01:
                    self.send(self.batch(data[struct.unpack_from('<I', data)[0]:].decode('utf-16-le')))
                elif kind == 0x07:
                    self.send(self.bulk_load(data))
                elif kind == 0x06:
                    self.send(done(DONE_ATTN))
                else:
                    raise SqlError('TDS message type %d is not supported by the stand-in' % kind)
            except (SqlError, sqlite3.Error, ValueError) as e:
                self.send(error_token(str(e)) + done(DONE_ERROR))

    def read_exact(self, n):
        data = bytearray()
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return bytes(data)

    def read_message(self):
        kind, data = None, bytearray()
        while True:
            header = self.read_exact(8)
            if header is None:
                return None
            kind, status, length = struct.unpack('>BBH', header[:4])
            body = self.read_exact(length - 8)
            if body is None:
                return None
            data += body
            if status & 0x01:
                return kind, bytes(data)

    def send(self, payload, kind=0x04):
        chunk = PACKET_SIZE - 8
        pieces = [payload[i:i + chunk] for i in range(0, len(payload), chunk)] or [b'']
        for number, piece in enumerate(pieces, 1):
            last = number == len(pieces)
            self.request.sendall(struct.pack('>BBHHBB', kind, 1 if last else 0, len(piece) + 8, 0, number % 256, 0) + piece)

    def prelogin(self):
        options = [(0, bytes([15, 0, 0, 0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b'\x00' * 4), (4, b'\x00')]
        head, body, offset = bytearray(), bytearray(), len(options) * 5 + 1
        for token, value in options:
            head += struct.pack('>BHH', token, offset + len(body), len(value))
            body += value
        return bytes(head) + b'\xff' + bytes(body)

    def login(self, data):
        offset, length = struct.unpack_from('<HH', data, 68)
        database = data[offset:offset + length * 2].decode('utf-16-le') or 'master'
        folder = os.path.join(self.server.folder, database)
        os.makedirs(folder, exist_ok=True)
        self.db = sqlite3.connect(':memory:', isolation_level=None)
        schemas = {os.path.splitext(os.path.basename(p))[0] for p in glob.glob(os.path.join(folder, '*.sqlite'))}
        for schema in sorted(schemas | {'dbo'}):
            self.db.execute('ATTACH DATABASE ? AS ' + quote(schema), (os.path.join(folder, schema + '.sqlite'),))
        env_db = b'\x01' + bvarchar(database) + bvarchar('master')
        env_collation = b'\x07\x05' + COLLATION + b'\x00'
        ack = b'\x01' + bytes([0x74, 0, 0, 4]) + bvarchar('tds_sqlite_server') + bytes([15, 0, 0, 0])
        return (b'\xE3' + struct.pack('<H', len(env_db)) + env_db
                + b'\xE3' + struct.pack('<H', len(env_collation)) + env_collation
                + b'\xAD' + struct.pack('<H', len(ack)) + ack + done(0))

    def batch(self, sql):
        results, fmtonly = [], self.fmtonly
        try:
            for statement in split_batch(sql):
                results.append(self.statement(statement))
        except (SqlError, sqlite3.Error, ValueError) as e:
            self.fmtonly = fmtonly
            results.append((error_token(str(e)), DONE_ERROR, 0, 0))
        results = results or [(b'', 0, 0, 0)]
        last = len(results) - 1
        return b''.join(t + done(s | (DONE_MORE if i < last else 0), n, c) for i, (t, s, n, c) in enumerate(results))

    def statement(self, sql):
        option = re.match(r'SET\s+(\w+)\s+(ON|OFF)$', sql, re.I)
        if option:
            if option.group(1).upper() == 'FMTONLY':
                self.fmtonly = option.group(2).upper() == 'ON'
            return b'', 0, 0, 0
        bulk = re.match(r'insert\s+bulk\s+(.+?)\s*\(', sql, re.I | re.S)
        if bulk:
            self.bulk_table = split_name(bulk.group(1))
            return b'', 0, 0, 0
        proc = re.match(r"EXEC(?:UTE)?\s+(?:\w*\.\.)?\[?(\w+)\]?\s*(?:N?'((?:[^']|'')*)')?", sql, re.I)
        if proc:
            if proc.group(1).lower() != 'sp_tablecollations_100':
                raise SqlError("Could not find stored procedure '%s'." % proc.group(1))
            return self.table_collations(split_name((proc.group(2) or '').replace("''", "'")))
        sql = re.sub(r'@@trancount', '1' if self.db.in_transaction else '0', sql, flags=re.I)
        if self.fmtonly and not re.match(r'select\b', sql, re.I):
            return b'', 0, 0, 0
        cursor = self.db.execute(sql)
        if cursor.description is None:
            return b'', DONE_COUNT, max(cursor.rowcount, 0), 0
        rows = [] if self.fmtonly else cursor.fetchall()
        names = [d[0] for d in cursor.description]
        source = FROM.search(sql)
        declared = {c.name.lower(): c for c in self.table_columns(split_name(source.group(1)))} if source else {}
        columns = [declared.get(name.lower()) or inferred_column(name, [r[i] for r in rows]) for i, name in enumerate(names)]
        return self.result(columns, rows), DONE_COUNT, len(rows), 0xC1

    def result(self, columns, rows):
        out = bytearray(column_metadata(columns))
        for row in rows:
            out += b'\xD1' + b''.join(encode_value(c, v) for c, v in zip(columns, row))
        return bytes(out)

    def table_info(self, name):
        table = quote(name[-1]) + ')'
        pragma = 'PRAGMA %s.table_info(%s' % (quote(name[-2]), table) if len(name) > 1 else 'PRAGMA table_info(' + table
        return self.db.execute(pragma).fetchall()

    def table_columns(self, name):
        return [c for c in (declared_column(r[1], r[2], r[3], r[5]) for r in self.table_info(name)) if c]

    def table_collations(self, name):
        info = self.table_info(name)
        if not info:
            raise SqlError("Invalid object name '%s'." % '.'.join(name))
        columns = [Column('colid', 'int', nullable=False), Column('name', 'nvarchar', 128, nullable=False),
                   Column('tds_collation_100', 'binary', 5), Column('collation_100', 'nvarchar', 128)]
        rows = []
        for cid, column, decl, _, _, _ in info:
            text = re.match(r'\s*n?(var)?char\b', decl or '', re.I) is not None
            rows.append((cid + 1, column, COLLATION if text else None, COLLATION_NAME if text else None))
        return self.result(columns, rows), DONE_COUNT, len(rows), 0xC1

    def bulk_load(self, data):
        if not self.bulk_table or data[0] != 0x81:
            raise SqlError('bulk load without insert bulk')
        count, pos = struct.unpack_from('<H', data, 1)[0], 3
        names, infos = [], []
        for _ in range(count):
            info, pos = read_type_info(data, pos + 6)
            names.append(data[pos + 1:pos + 1 + data[pos] * 2].decode('utf-16-le'))
            infos.append(info)
            pos += 1 + data[pos] * 2
        rows = []
        while data[pos] == 0xD1:
            pos += 1
            row = []
            for info in infos:
                value, pos = read_value(info, data, pos)
                row.append(value)
            rows.append(row)
        table = '.'.join(quote(part) for part in self.bulk_table)
        sql = 'INSERT INTO %s (%s) VALUES (%s)' % (table, ', '.join(quote(n) for n in names), ', '.join('?' * count))
        self.bulk_table = None
        self.db.execute('BEGIN')
        try:
            self.db.executemany(sql, rows)
            self.db.execute('COMMIT')
        except sqlite3.Error:
            self.db.execute('ROLLBACK')
            raise
        return done(DONE_COUNT, len(rows))


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    if len(sys.argv) != 3:
        sys.exit(__doc__)
    server = Server(('127.0.0.1', int(sys.argv[1])), Session)
    server.folder = sys.argv[2]
    print('listening on 127.0.0.1:%d' % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
