#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server (test use only): a small TDS 7.x server over SQLite.

It speaks enough TDS for Mono's System.Data.SqlClient with a SQL login: PRELOGIN (no
encryption), LOGIN7 checked against master..syslogins, SQL batches and sp_executesql RPC
calls. Each "SQL database" is an in-memory SQLite database attached under its name; the
T-SQL the library sends is translated to SQLite (see translate()) and really run there.

Usage: python3 sqlserver_stub.py [--port 14330] [--seed seed.sql] [--version 10.50.6000.34]
Settings can also come from SQLSTUB_PORT, SQLSTUB_SEED, SQLSTUB_VERSION, SQLSTUB_LEVEL,
SQLSTUB_EDITION.
"""
import argparse
import datetime
import os
import re
import socketserver
import sqlite3
import struct
import threading

HERE = os.path.dirname(os.path.abspath(__file__))
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
EPOCH = datetime.datetime(1900, 1, 1)
SETTINGS = {}


def parse_datetime(raw):
    text = raw.decode()
    for fmt in ("%Y-%m-%d %H:%M:%S.%f", "%Y-%m-%d %H:%M:%S", "%Y-%m-%dT%H:%M:%S", "%Y-%m-%d"):
        try:
            return datetime.datetime.strptime(text, fmt)
        except ValueError:
            pass
    return text


sqlite3.register_converter("DATETIME", parse_datetime)


class SqlError(Exception):
    def __init__(self, number, message, cls=16, state=1):
        Exception.__init__(self, message)
        self.number, self.message, self.cls, self.state = number, message, cls, state


# ---------------------------------------------------------------- the SQLite side

class Engine:
    """All databases in one SQLite connection; one lock serialises the sessions."""

    def __init__(self):
        self.lock = threading.RLock()
        self.db = sqlite3.connect(":memory:", check_same_thread=False, isolation_level=None,
                                  detect_types=sqlite3.PARSE_DECLTYPES)
        self.db.create_function("serverproperty", 1, serverproperty)
        self.databases = []
        self.attach("master")
        self.db.execute("CREATE TABLE master.sysprocesses (spid INT, dbid INT, loginame NVARCHAR(128),"
                        " hostname NVARCHAR(128), program_name NVARCHAR(128))")

    def attach(self, name):
        if self.find(name) is None:
            self.db.execute('ATTACH DATABASE ":memory:" AS "%s"' % name.replace('"', '""'))
            self.databases.append(name)

    def find(self, name):
        for db in self.databases:
            if db.lower() == name.lower():
                return db
        return None

    def db_id(self, name):
        row = self.db.execute("SELECT dbid FROM master.sysdatabases WHERE lower(name) = lower(?)",
                              (name,)).fetchone()
        return row[0] if row else None

    def run(self, session, text, params=None):
        """Runs a batch; returns a list of (columns, rows, rowcount) for its statements."""
        results = []
        with self.lock:
            for stmt in split_statements(text):
                use = re.match(r"(?is)^use\s+(\[[^\]]+\]|\w+)$", stmt)
                create = re.match(r"(?is)^create\s+database\s+(\[[^\]]+\]|\w+)$", stmt)
                if use:
                    session.use(unbracket(use.group(1)))
                    results.append((None, None, -1))
                    continue
                if create:
                    self.attach(unbracket(create.group(1)))
                    results.append((None, None, -1))
                    continue
                sql = translate(stmt, session)
                try:
                    cur = self.db.execute(sql, params or {})
                    if cur.description is None:
                        results.append((None, None, cur.rowcount))
                    else:
                        rows = cur.fetchall()
                        results.append(([d[0] or "" for d in cur.description], rows, len(rows)))
                except sqlite3.Error as e:
                    msg = str(e)
                    if "no such table" in msg:
                        raise SqlError(208, "Invalid object name '%s'." % msg.split(":")[-1].split(".")[-1].strip())
                    if "no such column" in msg:
                        raise SqlError(207, "Invalid column name '%s'." % msg.split(":")[-1].split(".")[-1].strip())
                    raise SqlError(102, "Incorrect syntax near statement (%s): %s" % (msg, stmt))
        return results


def serverproperty(name):
    return {"productversion": SETTINGS["version"], "productlevel": SETTINGS["level"],
            "edition": SETTINGS["edition"], "servername": "SQLSTUB",
            "machinename": "SQLSTUB"}.get(str(name).lower())


def unbracket(name):
    return name[1:-1].replace("]]", "]") if name.startswith("[") else name


def split_statements(text):
    """Splits on ';' and GO lines outside quotes; drops '--' comments and empty statements."""
    text = re.sub(r"(?im)^\s*GO\s*$", ";", text)
    parts, cur, quote, i = [], "", None, 0
    while i < len(text):
        ch = text[i]
        if quote:
            quote = None if ch == quote else quote
        elif text.startswith("--", i):
            i = text.find("\n", i) if "\n" in text[i:] else len(text)
            continue
        elif ch in "'\"[":
            quote = "]" if ch == "[" else ch
        elif ch == ";":
            parts.append(cur)
            cur, i = "", i + 1
            continue
        cur += ch
        i += 1
    return [p.strip() for p in parts + [cur] if p.strip()]


def translate(stmt, session):
    """T-SQL forms the library uses -> SQLite, for one statement (string literals kept)."""
    pieces = re.split(r"('(?:[^']|'')*')", stmt)
    for i in range(0, len(pieces), 2):  # even pieces are outside string literals
        s = pieces[i]
        s = re.sub(r"\[((?:[^\]]|\]\])*)\]", lambda m: '"%s"' % m.group(1).replace("]]", "]"), s)
        s = re.sub(r'("[^"]+"|\w+)\s*\.\s*(?:dbo)?\s*\.\s*', r"\1.", s)    # db..t, db.dbo.t -> db.t
        s = re.sub(r"(?i)\bDB_ID\(\s*\)", "DB_ID('%s')" % session.database.replace("'", "''"), s)
        s = re.sub(r"(?i)\bDB_ID\(([^()]*)\)",
                   r"(SELECT dbid FROM master.sysdatabases WHERE lower(name) = lower(\1))", s)
        s = re.sub(r"(?i)\bDB_NAME\(\s*\)", "'%s'" % session.database.replace("'", "''"), s)
        s = re.sub(r"(?i)@@version\b", "'%s'" % version_string().replace("'", "''"), s)
        s = re.sub(r"(?i)@@spid\b", str(session.spid), s)
        s = re.sub(r"(?i)\bgetdate\(\s*\)", "datetime('now', 'localtime')", s)
        # unqualified table names belong to the current database
        s = re.sub(r'(?i)\b(from|join|into|update|table)\s+("[^"]+"|\w+)\b(?!\s*\.)',
                   lambda m: '%s "%s".%s' % (m.group(1), session.database, m.group(2)), s)
        pieces[i] = s
    sql = "".join(pieces)
    top = re.match(r"(?is)^(select\s+(?:distinct\s+)?)top\s*\(?\s*(\d+)\s*\)?\s+(.*)$", sql)
    if top:
        sql = "%s%s LIMIT %s" % (top.group(1), top.group(3), top.group(2))
    return sql


def version_string():
    return "Microsoft SQL Server stand-in (test use only) - %s (%s) %s" % (
        SETTINGS["version"], SETTINGS["level"], SETTINGS["edition"])


# ---------------------------------------------------------------- TDS encoding

def b_varchar(s):
    data = s.encode("utf-16le")
    return bytes([len(data) // 2]) + data


def us_varchar(s):
    data = s.encode("utf-16le")
    return struct.pack("<H", len(data) // 2) + data


def envchange(kind, new, old):
    body = bytes([kind]) + (new if isinstance(new, bytes) else b_varchar(new)) + \
        (old if isinstance(old, bytes) else b_varchar(old))
    return b"\xE3" + struct.pack("<H", len(body)) + body


def message_token(token, number, text, cls, state=1):
    body = struct.pack("<iBB", number, state, cls) + us_varchar(text) + b_varchar("SQLSTUB") + \
        b_varchar("") + struct.pack("<i", 1)
    return bytes([token]) + struct.pack("<H", len(body)) + body


def done(token, status, count=0, curcmd=0xC1):
    return bytes([token]) + struct.pack("<HHQ", status, curcmd, count)


def column_kind(values):
    """Picks a TDS type from the values of one column: int, bigint, float, datetime or nvarchar."""
    kinds = set(type(v) for v in values if v is not None)
    if kinds and kinds <= {int, bool}:
        if all(-2 ** 31 <= v < 2 ** 31 for v in values if v is not None):
            return "int"
        return "bigint"
    if kinds and kinds <= {int, float}:
        return "float"
    if kinds and kinds <= {datetime.datetime, datetime.date}:
        return "datetime"
    return "nvarchar"


TYPE_INFO = {"int": b"\x26\x04", "bigint": b"\x26\x08", "float": b"\x6D\x08", "datetime": b"\x6F\x08",
             "nvarchar": b"\xE7" + struct.pack("<H", 8000) + COLLATION}


def encode_value(kind, v):
    if v is None:
        return b"\xFF\xFF" if kind == "nvarchar" else b"\x00"
    if kind == "int":
        return b"\x04" + struct.pack("<i", v)
    if kind == "bigint":
        return b"\x08" + struct.pack("<q", v)
    if kind == "float":
        return b"\x08" + struct.pack("<d", v)
    if kind == "datetime":
        if not isinstance(v, datetime.datetime):
            v = datetime.datetime(v.year, v.month, v.day)
        delta = v - EPOCH
        ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
        return b"\x08" + struct.pack("<iI", delta.days, ticks)
    if isinstance(v, bytes):
        v = v.hex()
    data = str(v)[:4000].encode("utf-16le")  # nvarchar(4000) is all this stand-in sends
    return struct.pack("<H", len(data)) + data


def result_tokens(columns, rows):
    kinds = [column_kind([r[i] for r in rows]) for i in range(len(columns))]
    out = b"\x81" + struct.pack("<H", len(columns))
    for name, kind in zip(columns, kinds):
        out += struct.pack("<IH", 0, 0x0001) + TYPE_INFO[kind] + b_varchar(name)
    for row in rows:
        out += b"\xD1" + b"".join(encode_value(k, v) for k, v in zip(kinds, row))
    return out


# ---------------------------------------------------------------- TDS decoding

class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def plp(self):
        if self.unpack("<Q") == 0xFFFFFFFFFFFFFFFF:
            return None
        data = b""
        while True:
            n = self.unpack("<I")
            if n == 0:
                return data
            data += self.take(n)

    def param_value(self):
        """Reads TYPE_INFO and value of one RPC parameter; returns a Python value."""
        t = self.unpack("<B")
        if t in (0x26, 0x68, 0x6D, 0x6F, 0x24, 0x6E, 0x6A, 0x6C):  # INTN BITN FLTN DATETIMEN GUID MONEYN DECIMALN
            self.take(1)
            if t in (0x6A, 0x6C):
                prec, scale = self.take(2)
            raw = self.take(self.unpack("<B"))
            if not raw:
                return None
            if t in (0x26, 0x68):
                return int.from_bytes(raw, "little", signed=True)
            if t == 0x6D:
                return struct.unpack("<d" if len(raw) == 8 else "<f", raw)[0]
            if t == 0x6F:
                days, ticks = struct.unpack("<iI", raw) if len(raw) == 8 else struct.unpack("<HH", raw)
                if len(raw) == 4:
                    ticks *= 60 * 300
                v = EPOCH + datetime.timedelta(days=days, seconds=ticks / 300.0)
                return v.strftime("%Y-%m-%d %H:%M:%S.%f")[:23]
            if t in (0x6A, 0x6C):
                n = int.from_bytes(raw[1:], "little") / (10 ** scale)
                return n if raw[0] else -n
            return raw.hex()
        if t in (0xE7, 0xA7, 0xEF, 0xAF, 0xA5, 0xAD):  # nvarchar varchar nchar char varbinary binary
            maxlen = self.unpack("<H")
            if t in (0xE7, 0xA7, 0xEF, 0xAF):
                self.take(5)
            if maxlen == 0xFFFF:
                raw = self.plp()
            else:
                n = self.unpack("<H")
                raw = None if n == 0xFFFF else self.take(n)
            if raw is None:
                return None
            if t in (0xE7, 0xEF):
                return raw.decode("utf-16le")
            return raw.decode("cp1252") if t in (0xA7, 0xAF) else raw
        if t in (0x63, 0x23):  # ntext text
            self.take(4 + 5)
            n = self.unpack("<i")
            raw = self.take(n) if n >= 0 else None
            return None if raw is None else raw.decode("utf-16le" if t == 0x63 else "cp1252")
        raise SqlError(8016, "The stand-in does not read parameters of TDS type 0x%02X." % t)


def parse_login(data):
    r = Reader(data)
    _, tds_version, packet_size = struct.unpack("<III", r.take(12))
    r.take(24)
    fields = [struct.unpack("<HH", r.take(4)) for _ in range(9)]  # host user pass app server ext lib lang db

    def text(i, password=False):
        off, n = fields[i]
        raw = data[off:off + n * 2]
        if password:
            raw = bytes((((b ^ 0xA5) << 4) & 0xF0) | ((b ^ 0xA5) >> 4) for b in raw)
        return raw.decode("utf-16le")
    return {"tds": tds_version, "packet_size": packet_size, "host": text(0), "user": text(1),
            "password": text(2, True), "app": text(3), "database": text(8)}


# ---------------------------------------------------------------- sessions

class Session(socketserver.BaseRequestHandler):
    spid_lock = threading.Lock()
    next_spid = 51

    def setup(self):
        self.engine = self.server.engine
        self.packet_size = 4096
        self.database = "master"
        self.login_database = "master"
        with Session.spid_lock:
            self.spid = Session.next_spid
            Session.next_spid += 1

    def recv_exact(self, n):
        buf = b""
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                raise EOFError
            buf += chunk
        return buf

    def read_message(self):
        data, first_status = b"", None
        while True:
            kind, status, length = struct.unpack(">BBH", self.recv_exact(4))
            self.recv_exact(4)
            data += self.recv_exact(length - 8)
            first_status = status if first_status is None else first_status
            if status & 0x01:
                return kind, first_status, data

    def send(self, payload, kind=0x04):
        size = self.packet_size - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for i, chunk in enumerate(chunks):
            last = i == len(chunks) - 1
            self.request.sendall(struct.pack(">BBHHBB", kind, 1 if last else 0, len(chunk) + 8,
                                             self.spid, (i + 1) % 256, 0) + chunk)

    def use(self, name):
        db = self.engine.find(name)
        if db is None:
            raise SqlError(911, "Database '%s' does not exist. Make sure that the name is entered correctly." % name)
        old, self.database = self.database, db
        self.engine.db.execute("UPDATE master.sysprocesses SET dbid = ? WHERE spid = ?",
                               (self.engine.db_id(db), self.spid))
        self.pending_env += envchange(1, db, old)

    def handle(self):
        self.pending_env = b""
        try:
            while True:
                kind, status, data = self.read_message()
                if kind == 0x12:
                    self.prelogin()
                elif kind == 0x10:
                    if not self.login(data):
                        return
                elif kind in (0x01, 0x03):
                    if status & 0x18 and self.database != self.login_database:  # RESETCONNECTION
                        with self.engine.lock:
                            self.use(self.login_database)
                    self.execute(kind, data)
                elif kind == 0x06:
                    self.send(done(0xFD, 0x0020))
                elif kind == 0x0E:
                    self.send(done(0xFD, 0x0000))  # transaction manager requests: accepted, ignored
        except (EOFError, ConnectionError):
            pass
        finally:
            with self.engine.lock:
                self.engine.db.execute("DELETE FROM master.sysprocesses WHERE spid = ?", (self.spid,))

    def prelogin(self):
        major, minor, build = (int(x) for x in (SETTINGS["version"].split(".") + ["0", "0"])[:3])
        options = [(0, struct.pack(">BBH", major, minor, build) + b"\x00\x00"),
                   (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
        offset = len(options) * 5 + 1
        head, body = b"", b""
        for token, value in options:
            head += struct.pack(">BHH", token, offset + len(body), len(value))
            body += value
        self.send(head + b"\xFF" + body)

    def login(self, data):
        login = parse_login(data)
        self.packet_size = min(max(login["packet_size"] or 4096, 512), 32767)
        with self.engine.lock:
            row = self.engine.db.execute("SELECT password FROM master.syslogins WHERE lower(name) = lower(?)",
                                         (login["user"],)).fetchone()
            database = self.engine.find(login["database"] or "master")
            if row is None or row[0] != login["password"]:
                return self.fail(18456, "Login failed for user '%s'." % login["user"])
            if database is None:
                return self.fail(4060, 'Cannot open database "%s" requested by the login. The login failed.'
                                 % login["database"])
            self.database = self.login_database = database
            self.engine.db.execute("INSERT INTO master.sysprocesses VALUES (?, ?, ?, ?, ?)",
                                   (self.spid, self.engine.db_id(database), login["user"], login["host"],
                                    login["app"]))
        major, minor, build = (int(x) for x in (SETTINGS["version"].split(".") + ["0", "0"])[:3])
        ack = b"\x01" + struct.pack("<I", login["tds"])[::-1] + b_varchar("Microsoft SQL Server") + \
            struct.pack(">BBH", major, minor, build)
        self.send(envchange(1, database, "master") + envchange(7, b"\x05" + COLLATION, b"\x00") +
                  envchange(2, "us_english", "") +
                  b"\xAD" + struct.pack("<H", len(ack)) + ack +
                  envchange(4, str(self.packet_size), "4096") + done(0xFD, 0x0000, curcmd=0))
        return True

    def fail(self, number, text):
        self.send(message_token(0xAA, number, text, 14) + done(0xFD, 0x0002, curcmd=0))
        return False

    def execute(self, kind, data):
        r = Reader(data)
        total = struct.unpack("<I", data[:4])[0] if len(data) >= 10 else 0
        if 4 < total <= len(data) and data[8:10] in (b"\x01\x00", b"\x02\x00", b"\x03\x00"):
            r.pos = total  # skip ALL_HEADERS (TDS 7.2+)
        final_token, more_token = 0xFD, 0xFD
        params = {}
        if kind == 0x01:
            text = r.take(len(data)).decode("utf-16le")
        else:
            final_token, more_token = 0xFE, 0xFF
            n = r.unpack("<H")
            proc = r.unpack("<H") if n == 0xFFFF else r.take(n * 2).decode("utf-16le")
            r.take(2)
            values = []
            try:
                while r.pos < len(data):
                    name = r.take(r.unpack("<B") * 2).decode("utf-16le")
                    r.take(1)
                    values.append((name, r.param_value()))
            except SqlError as e:
                return self.send(message_token(0xAA, e.number, e.message, e.cls) + done(final_token, 0x0002))
            if proc not in (10, "sp_executesql") or not values:
                return self.send(message_token(0xAA, 2812, "Could not find stored procedure '%s'." % proc, 16)
                                 + done(final_token, 0x0002))
            text = values[0][1]
            params = {name.lstrip("@"): value for name, value in values[2:]}
        out = b""
        try:
            results = self.engine.run(self, text, params)
            for columns, rows, count in results:
                out += self.pending_env
                self.pending_env = b""
                if columns is not None:
                    out += result_tokens(columns, rows)
                out += done(more_token, 0x0001 | (0x0010 if count >= 0 else 0), max(count, 0))
            out += self.pending_env
            if kind == 0x03:
                out += b"\x79" + struct.pack("<i", 0)
            out += done(final_token, 0x0000)
        except SqlError as e:
            out += self.pending_env + message_token(0xAA, e.number, e.message, e.cls) + done(final_token, 0x0002)
        self.pending_env = b""
        self.send(out)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    p = argparse.ArgumentParser(description="Stand-in for Microsoft SQL Server (test use only)")
    p.add_argument("--port", type=int, default=int(os.environ.get("SQLSTUB_PORT", "14330")))
    p.add_argument("--seed", default=os.environ.get("SQLSTUB_SEED", os.path.join(HERE, "seed.sql")))
    p.add_argument("--version", default=os.environ.get("SQLSTUB_VERSION", "10.50.6000.34"))
    p.add_argument("--level", default=os.environ.get("SQLSTUB_LEVEL", "SP3"))
    p.add_argument("--edition", default=os.environ.get("SQLSTUB_EDITION", "Express Edition"))
    args = p.parse_args()
    SETTINGS.update(version=args.version, level=args.level, edition=args.edition)
    engine = Engine()

    class Seeder:
        spid, database = 0, "master"

        def use(self, name):
            self.database = engine.find(name) or name
    seeder = Seeder()
    seeder.engine = engine
    with open(args.seed, encoding="utf-8") as f:
        engine.run(seeder, f.read())
    server = Server(("127.0.0.1", args.port), Session)
    server.engine = engine
    print("sqlserver stand-in listening on 127.0.0.1:%d (version %s)" % (args.port, args.version), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
