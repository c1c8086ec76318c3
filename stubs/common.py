"""Shared plumbing of the bench stand-ins, for running iRunner on one machine.

listen() serves a TCP port on one loopback address (127.0.0.x only), a thread per
client. TelnetConn is the server end of a telnet session: it strips the client's
IAC negotiation, turns CR, LF, CR LF and CR NUL into one CR, keeps what was typed
ahead until it is read, and can hand the input to a sink (a running command).
"""
import ipaddress
import socket
import sys
import threading
import time

IAC, SB, SE, IP = 255, 250, 240, 244


def log(name, msg):
    print(time.strftime("%H:%M:%S"), name + ":", msg, flush=True)


def check_address(address):
    """Stand-ins use loopback addresses only."""
    if ipaddress.ip_address(address) not in ipaddress.ip_network("127.0.0.0/8"):
        raise ValueError(f"{address}: stand-ins listen on 127.0.0.x only")
    return address


class Listener:
    """Accepts on address:port (SO_REUSEADDR) and runs handler(sock) on a thread per client."""

    def __init__(self, address, port, handler, name=""):
        self.name, self.handler = name or f"{address}:{port}", handler
        self.sock = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
        self.sock.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        self.sock.bind((check_address(address), port))
        self.sock.listen(16)
        threading.Thread(target=self._accept, daemon=True).start()

    def _accept(self):
        while True:
            try:
                client, _ = self.sock.accept()
            except OSError:
                return
            threading.Thread(target=self._serve, args=(client,), daemon=True).start()

    def _serve(self, client):
        try:
            self.handler(client)
        except OSError:
            pass  # the client went away
        except Exception as e:  # keep the stand-in up, show the fault
            log(self.name, f"error: {e!r}")
            import traceback; traceback.print_exc(file=sys.stdout)
        finally:
            client.close()

    def close(self):
        try:
            self.sock.shutdown(socket.SHUT_RDWR)  # wakes accept()
        except OSError:
            pass
        self.sock.close()


def listen(address, port, handler, name=""):
    return Listener(address, port, handler, name)


class TelnetConn:
    """Telnet server end. Input is decoded by a reader thread; while `sink` is set it
    gets the decoded bytes (None at hang-up), else they wait in `buf` for readline()."""

    def __init__(self, sock):
        self.sock = sock
        self.cond = threading.Condition()   # guards buf, closed and sink
        self.buf = bytearray()
        self.closed = False
        self.sink = None
        self._send_lock = threading.Lock()
        self._mode = 0      # 0 text, 1 after IAC, 2 option byte, 3 in SB, 4 IAC inside SB
        self._cr = False    # last text byte was CR: a following LF or NUL is dropped
        threading.Thread(target=self._reader, daemon=True).start()

    def _decode(self, data):
        out = bytearray()
        for b in data:
            m = self._mode
            if m == 1:
                self._mode = 2 if 251 <= b <= 254 else 3 if b == SB else 0
                if b == IP:
                    out.append(3)           # telnet "interrupt process" = Ctrl-C
                if b != IAC:
                    continue                # IAC IAC falls through as a literal 255
            elif m == 2:
                self._mode = 0
                continue
            elif m >= 3:
                self._mode = 4 if b == IAC and m == 3 else 0 if (m == 4 and b == SE) else 3
                continue
            elif b == IAC:
                self._mode = 1
                continue
            if self._cr and b in (10, 0):
                self._cr = False
                continue
            self._cr = b == 13
            out.append(13 if b == 10 else b)
        return bytes(out)

    def _reader(self):
        while True:
            try:
                data = self.sock.recv(4096)
            except OSError:
                data = b""
            with self.cond:
                if not data:
                    self.closed = True
                    self.cond.notify_all()
                    if self.sink:
                        self.sink(None)
                    return
                data = self._decode(data)
                if self.sink:
                    self.sink(data)
                else:
                    self.buf += data
                    self.cond.notify_all()

    def send(self, data):
        """Sends bytes (or text, with \\n as CR LF) to the client, doubling IAC bytes."""
        if isinstance(data, str):
            data = data.replace("\r\n", "\n").replace("\n", "\r\n").encode("latin-1", "replace")
        with self._send_lock:
            self.sock.sendall(data.replace(b"\xff", b"\xff\xff"))

    def unread(self, data):
        """Puts bytes back in front of the typed-ahead input."""
        with self.cond:
            self.buf[:0] = data
            self.cond.notify_all()

    def readline(self, echo=True):
        """One line as a terminal reads it: echoes typed characters (unless echo is
        False), handles backspace, Ctrl-C drops the line ("^C", returns ""). None at EOF."""
        line = bytearray()
        while True:
            with self.cond:
                while not self.buf and not self.closed:
                    self.cond.wait()
                if not self.buf:
                    return None
                b = self.buf.pop(0)
            if b == 13:
                self.send(b"\r\n")
                return line.decode("latin-1")
            if b == 3:
                self.send(b"^C\r\n")
                return ""
            if b in (8, 127):
                if line:
                    line.pop()
                    if echo:
                        self.send(b"\b \b")
            elif b >= 32 or b == 9:
                line.append(b)
                if echo:
                    self.send(bytes([b]))

    def close(self):
        try:
            self.sock.shutdown(socket.SHUT_RDWR)
        except OSError:
            pass
