"""Stand-in for the QXDM licence service (QCTIAppServer's remote licence port), for running
iRunner on one machine. Kind "licence": telnet on ADDRESS:port (bench.conf port=, default
6006), prompt "LK>". telnetUELogging asks it with "keep" and gives the licence back with
"drop". This stand-in has no licences: "keep" is always refused (it never answers
"Got licence"), "drop" is taken, "exit"/"quit" ends the session.
"""
from common import TelnetConn, listen, log


class Licence:
    def __init__(self, dev):
        self.name = dev.name
        self.listener = listen(dev.address, int(dev.opts.get("port", 6006)), self.serve, dev.name)

    def serve(self, sock):
        c = TelnetConn(sock)
        c.send("QXDM licence service\n")
        while True:
            c.send("LK>")
            line = c.readline()
            if line is None:
                return
            cmd = line.strip().lower()
            if cmd:
                log(self.name, f"cmd: {cmd}")
            if cmd == "keep":
                c.send("Licence refused: no licence free\n")
            elif cmd == "drop":
                c.send("No licence held; dropped\n")
            elif cmd in ("exit", "quit"):
                return
            elif cmd:
                c.send(f"Unknown command {cmd}; commands: keep, drop, exit\n")

    def close(self):
        self.listener.close()


def start(dev):
    return Licence(dev)
