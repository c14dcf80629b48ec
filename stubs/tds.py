#!/usr/bin/python3
# Stand-in for SQL Server, which cannot be had here: a small TDS 7.4 server on 127.0.0.1 that takes
# SqlClient's connections and hands every SQL batch and stored-procedure call on to MariaDB with
# the login's user, password and database, sending back every result set (each column as
# NVARCHAR) and MariaDB's errors. Usage: tds.py [port] (default 14330).
import socketserver
import struct
import sys

import pymysql

MARIADB_SOCKET = '/run/mysqld/mysqld.sock'
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
MORE, ERROR, COUNT = 0x01, 0x02, 0x10


def done(token, status, count=0):
    return struct.pack('<BHHQ', token, status, 0, count)


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16le')


def error(message, number=50000):
    text = message.encode('utf-16le')
    body = struct.pack('<IBBH', number, 1, 16, len(message)) + text + b_varchar('tds') + b_varchar('') + struct.pack('<I', 1)
    return struct.pack('<BH', 0xAA, len(body)) + body + done(DONE, ERROR)


def prelogin():
    options = [(0, bytes([15, 0, 0x07, 0xD0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b'\0\0\0\0'), (4, b'\x00')]
    head, body = b'', b''
    for token, value in options:
        head += struct.pack('>BHH', token, 5 * len(options) + 1 + len(body), len(value))
        body += value
    return head + b'\xff' + body


def login_field(data, pos):
    offset, chars = struct.unpack_from('<HH', data, pos)
    return data[offset:offset + 2 * chars]


def login_ack():
    env = bytes([7, 5]) + COLLATION + b'\x00'
    ack = b'\x01' + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar('tds') + bytes([1, 0, 0, 0])
    return struct.pack('<BH', 0xE3, len(env)) + env + struct.pack('<BH', 0xAD, len(ack)) + ack + done(DONE, 0)


def text(value):
    return value.decode() if isinstance(value, bytes) else str(value)


def result_set(cursor, done_token):
    rows = [[None if v is None else text(v).encode('utf-16le') for v in row] for row in cursor.fetchall()]
    wide = [any(row[i] is not None and len(row[i]) > 8000 for row in rows) for i in range(len(cursor.description))]
    out = struct.pack('<BH', 0x81, len(wide))
    for column, plp in zip(cursor.description, wide):
        out += struct.pack('<IHBH', 0, 1, 0xE7, 0xFFFF if plp else 8000) + COLLATION + b_varchar(column[0])
    for row in rows:
        out += b'\xd1'
        for value, plp in zip(row, wide):
            if plp:
                out += b'\xff' * 8 if value is None else struct.pack('<Q', len(value)) + (struct.pack('<I', len(value)) + value if value else b'') + b'\0\0\0\0'
            else:
                out += b'\xff\xff' if value is None else struct.pack('<H', len(value)) + value
    return out + done(done_token, MORE | COUNT, len(rows))


def rpc_call(data):
    """Returns the procedure's name and its parameters' values, in the order sent."""
    length = struct.unpack_from('<H', data)[0]
    name = data[2:2 + 2 * length].decode('utf-16le').strip('[]')
    pos, values = 2 + 2 * length + 2, []
    while pos < len(data):
        pos += 1 + 2 * data[pos] + 1
        kind = data[pos]
        pos += 1
        if kind == 0x26:
            size = data[pos + 1]
            values.append(int.from_bytes(data[pos + 2:pos + 2 + size], 'little', signed=True) if size else None)
            pos += 2 + size
        elif kind == 0xE7:
            maxlen = struct.unpack_from('<H', data, pos)[0]
            pos += 7
            if maxlen == 0xFFFF:
                total = struct.unpack_from('<Q', data, pos)[0]
                pos += 8
                value = None if total == 0xFFFFFFFFFFFFFFFF else b''
                while value is not None:
                    chunk = struct.unpack_from('<I', data, pos)[0]
                    pos += 4
                    if chunk == 0:
                        break
                    value += data[pos:pos + chunk]
                    pos += chunk
            else:
                size = struct.unpack_from('<H', data, pos)[0]
                pos += 2
                value = None if size == 0xFFFF else data[pos:pos + size]
                pos += 0 if value is None else size
            values.append(None if value is None else value.decode('utf-16le'))
        else:
            raise ValueError('parameter type 0x%02x is not supported' % kind)
    return name, values


class Session(socketserver.BaseRequestHandler):
    def read(self, count):
        data = b''
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def read_message(self):
        data, reset = b'', False
        while True:
            kind, status, length = struct.unpack('>BBH', self.read(8)[:4])
            data += self.read(length - 8)
            reset = reset or bool(status & 0x08)
            if status & 0x01:
                return kind, data, reset

    def send(self, data):
        chunks = [data[i:i + 4088] for i in range(0, len(data), 4088)] or [b'']
        for i, chunk in enumerate(chunks):
            last = 1 if i == len(chunks) - 1 else 0
            self.request.sendall(struct.pack('>BBHHBB', 4, last, len(chunk) + 8, 0, (i + 1) % 256, 0) + chunk)

    def connect(self):
        self.db = pymysql.connect(unix_socket=MARIADB_SOCKET, user=self.login[0], password=self.login[1],
                                  database=self.login[2] or None, autocommit=True, charset='utf8mb4')

    def run(self, data, kind):
        data = data[struct.unpack_from('<I', data)[0]:]
        with self.db.cursor() as cursor:
            if kind == 1:
                cursor.execute(data.decode('utf-16le'))
            else:
                name, values = rpc_call(data)
                cursor.execute('CALL `%s`(%s)' % (name, ', '.join(['%s'] * len(values))), values)
            out, token = b'', DONE if kind == 1 else DONEINPROC
            while True:
                if cursor.description:
                    out += result_set(cursor, token)
                if not cursor.nextset():
                    break
        if kind == 1:
            return out + done(DONE, COUNT, max(cursor.rowcount, 0))
        return out + b'\x79' + struct.pack('<i', 0) + done(DONEPROC, 0)

    def handle(self):
        self.db = None
        try:
            while True:
                kind, data, reset = self.read_message()
                if kind == 0x12:
                    self.send(prelogin())
                elif kind == 0x10:
                    self.login = [login_field(data, 40).decode('utf-16le'),
                                  bytes((((b ^ 0xA5) << 4) & 0xF0) | ((b ^ 0xA5) >> 4) for b in login_field(data, 44)).decode('utf-16le'),
                                  login_field(data, 68).decode('utf-16le')]
                    try:
                        self.connect()
                        self.send(login_ack())
                    except pymysql.MySQLError as e:
                        self.send(error(str(e.args[-1]), 18456))
                        return
                elif kind in (1, 3):
                    if reset:
                        self.db.close()
                        self.connect()
                    try:
                        self.send(self.run(data, kind))
                    except (pymysql.MySQLError, ValueError) as e:
                        self.send(error(str(e.args[-1])))
                elif kind == 6:
                    self.send(done(DONE, 0x20))
        except EOFError:
            pass
        finally:
            if self.db:
                self.db.close()


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == '__main__':
    Server(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 14330), Session).serve_forever()
