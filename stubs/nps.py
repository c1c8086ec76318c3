"""Stand-in for the bench's network power switch, for running iRunner on one machine.

Kind "nps": telnet on ADDRESS:23, "login:" and "password:" prompts, then the prompt
"NPS> ". Commands:
    /on PORTS, /off PORTS   ports separated by spaces (or "*" for all); asks
                            "Sure? (Y/N):" and switches those outlets on "Y"
    /s                      the outlets and their states
    /x                      hangs up
Each outlet's state is kept in WORK/outlets ("4 ON" a line) and each switching is
appended to WORK/events.log ("HH:MM:SS off 4"), so a test can read both.

Settings (bench.conf): login, password, outlets (number of outlets, default 8;
all start OFF), work.
"""
import threading
import time

from common import TelnetConn, listen, log


class Nps:
    def __init__(self, dev):
        self.dev, self.name = dev, dev.name
        o = dev.opts
        self.login, self.password = o.get("login", "admin"), o.get("password", "")
        self.state = {n: False for n in range(1, int(o.get("outlets", "8")) + 1)}
        self.lock = threading.Lock()
        self.events = dev.work / "events.log"
        self.events.write_text("")
        self.save()
        self.listener = listen(dev.address, 23, self.serve, self.name)

    def save(self):
        (self.dev.work / "outlets").write_text(
            "".join(f"{n} {'ON' if on else 'OFF'}\n" for n, on in self.state.items()))

    def switch(self, on, ports):
        with self.lock:
            for n in ports:
                self.state[n] = on
            self.save()
            with open(self.events, "a") as f:
                f.write(f"{time.strftime('%H:%M:%S')} {'on' if on else 'off'} {' '.join(map(str, ports))}\n")
        log(self.name, f"{'on' if on else 'off'} {ports}")

    def status(self):
        with self.lock:
            return "".join(f"  {n:>2}   {'ON' if on else 'OFF'}\n" for n, on in self.state.items())

    def ports(self, words):
        """The outlet numbers of words ("*" for all), or None if one is not an outlet."""
        if words == ["*"]:
            return list(self.state)
        try:
            ports = [int(w) for w in words]
        except ValueError:
            return None
        return ports if ports and all(n in self.state for n in ports) else None

    def serve(self, sock):
        c = TelnetConn(sock)
        c.send("\nNetwork Power Switch\n\n")
        while True:
            c.send("login: ")
            user = c.readline()
            if user is None:
                return
            c.send("password: ")
            password = c.readline(echo=False)
            if password is None:
                return
            if (user.strip(), password) == (self.login, self.password):
                break
            log(self.name, f"login refused: {user!r}")
            c.send("\nInvalid password\n\n")
        log(self.name, f"login {user.strip()}")
        while True:
            c.send("\nNPS> ")
            line = c.readline()
            if line is None:
                return
            words = line.split()
            if not words:
                continue
            log(self.name, f"cmd: {line.strip()}")
            cmd = words[0].lower()
            if cmd in ("/on", "/off"):
                ports = self.ports(words[1:])
                if ports is None:
                    c.send("\n  Invalid port\n")
                    continue
                c.send("\n  Sure? (Y/N): ")
                answer = c.readline()
                if answer is None:
                    return
                if answer.strip().upper() == "Y":
                    self.switch(cmd == "/on", ports)
                    c.send(f"\n  Outlets {' '.join(map(str, ports))} switched {cmd[1:].upper()}\n")
            elif cmd == "/s":
                c.send("\n  Port State\n" + self.status())
            elif cmd == "/x":
                return
            else:
                c.send("\n  Invalid command\n")

    def close(self):
        self.listener.close()


def start(dev):
    return Nps(dev)
