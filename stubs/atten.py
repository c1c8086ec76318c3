"""Stand-in for the bench's programmable attenuators, for running iRunner on one machine.

Kind "jfw" (telnetJFW): ports A1..A32 (ports=N), each holding a value in dB (0..max).
    s<port> <dB>   sets one, silently ("sA1 10", "sa5 127")
    r<port>        answers its value ("10 dB")
    a bad port or value answers "error: ..."; anything else, the empty lines of the
    handshake too, answers "Command error".
Kind "afx" (telnetAFX): ports 1..N (ports=N, default 8).
    attn <port> <dB>   sets one, silently (dB may have decimals)
    attn? <port>       answers its value ("10.00")
    empty lines are ignored; anything else answers "error: ...".

Telnet on ADDRESS:port (port= as in the jfw_node/afx_node line of run/Host.config), no
echo, so a read-back holds only the answer. The values are the state: several clients
share them, and every change is written to WORK/ports.txt ("A1 10" a line), which is
read back at start. Settings (bench.conf): port, ports, max (highest dB, default 127).
"""
import re
import threading

from common import TelnetConn, listen, log


class Attenuator:
    def __init__(self, dev):
        self.name, self.afx = dev.name, dev.kind == "afx"
        o = dev.opts
        n = int(o.get("ports", 8 if self.afx else 32))
        self.max = float(o.get("max", 127))
        self.ports = {(str(i) if self.afx else f"A{i}"): 0.0 for i in range(1, n + 1)}
        self.file = dev.work / "ports.txt"
        if self.file.exists():
            for line in self.file.read_text().splitlines():
                port, value = line.split()
                if port in self.ports:
                    self.ports[port] = float(value)
        self.lock = threading.Lock()
        self.listener = listen(dev.address, int(o["port"]), self.serve, dev.name)

    def set(self, port, text):
        """Sets a port; returns an error text or None."""
        port = port.upper()
        if port not in self.ports:
            return f"error: no port {port}"
        try:
            value = float(text)
        except ValueError:
            return f"error: bad value {text}"
        if not 0 <= value <= self.max:
            return f"error: {text} dB out of range 0..{self.max:g}"
        with self.lock:
            self.ports[port] = value
            tmp = self.file.with_suffix(".tmp")
            tmp.write_text("".join(f"{p} {v:g}\n" for p, v in self.ports.items()))
            tmp.replace(self.file)

    def get(self, port):
        port = port.upper()
        if port not in self.ports:
            return f"error: no port {port}"
        with self.lock:
            value = self.ports[port]
        return f"{value:.2f}" if self.afx else f"{value:g} dB"

    def answer(self, line):
        """The reply to one command line, or None for none."""
        if self.afx:
            if not line:
                return None
            m = re.fullmatch(r"attn\s+(\S+)\s+(\S+)", line, re.I)
            if m:
                return self.set(m[1], m[2])
            m = re.fullmatch(r"attn\?\s+(\S+)", line, re.I)
            return self.get(m[1]) if m else f"error: unknown command {line}"
        m = re.fullmatch(r"s(a\d+)\s+(\S+)", line, re.I)
        if m:
            return self.set(m[1], m[2])
        m = re.fullmatch(r"r(a\d+)", line, re.I)
        return self.get(m[1]) if m else "Command error"

    def serve(self, sock):
        c = TelnetConn(sock)
        log(self.name, "connected")
        while True:
            with c.cond:     # one line up to CR (TelnetConn makes CR LF one CR), not echoed
                while 13 not in c.buf and not c.closed:
                    c.cond.wait()
                if 13 not in c.buf:
                    return
                i = c.buf.index(13)
                line = c.buf[:i].decode("latin-1").strip()
                del c.buf[:i + 1]
            reply = self.answer(line)
            if line:
                log(self.name, f"cmd: {line}" + (f" -> {reply}" if reply else ""))
            if reply:
                c.send(reply + "\n")

    def close(self):
        self.listener.close()


def start(dev):
    return Attenuator(dev)
