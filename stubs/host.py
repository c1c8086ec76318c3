"""Stand-in for the bench's iperf hosts, for running iRunner on one machine.

Kinds "winhost" (a Windows PC: "login:"/"password:", prompt "D:\\logs>") and
"linhost" (a Linux PC: "login:"/"Password:", prompt "lin@name:~$ ") serve telnet
on ADDRESS:23. After login each command line runs for real through /bin/sh -c in
a pseudo-terminal, in the session's current folder under the host's work folder,
so output (iperf's interval lines) arrives as it is printed. Ctrl-C interrupts the
command (SIGINT to its process group); other input goes to its terminal (echoed
there on Linux only) and what the command did not read comes back as typed-ahead
input for the prompt.

Windows flavour: drive letters are folders WORK/C, WORK/D...; "D:", cd/chdir,
md/mkdir, del/erase, echo TEXT [> FILE] and exit are done here, on those folders
("D:\\logs\\run1" -> WORK/D/logs/run1). Other lines are translated to sh: quotes
and backslashes keep their Windows meaning, redirect targets are mapped, and the
first word of each command loses its path, then (if needed) its .exe/.bat/.cmd/.pl
ending, so "C:\\tools\\foo.exe x" runs stubs/bin/win/foo or stubs/bin/foo or foo on
PATH; a name found nowhere gets cmd's "is not recognized" message.

Stand-in commands: PATH is stubs/bin/win (or stubs/bin/lin) : stubs/bin : PATH.
Put a small executable there, named as the program calls it (ipconfig, find and
ifconfig answer from this host's settings this way). Commands get IRUNNER_HOST,
IRUNNER_WORK (Windows drive X: is $IRUNNER_WORK/X), IRUNNER_DATA_ADDR and
IRUNNER_MASK in their environment; win_to_local() below maps a Windows path.

Settings (bench.conf): login, password, data (the address ipconfig/ifconfig
show, default 127.0.0.1), mask (default 255.0.0.0), work, drives (winhost,
default C,D: the drive folders made at start).
"""
import os
import re
import select
import shlex
import shutil
import signal
import subprocess
import termios
import time
from pathlib import Path

from common import TelnetConn, listen, log

BIN = Path(__file__).resolve().parent / "bin"
EXIT = object()
WIN_EXTS = (".exe", ".bat", ".cmd", ".com", ".pl")


def win_to_local(work, path, drive="C", cwd=()):
    """Maps a Windows path to (drive, parts, local Path) under work: "D:\\a\\..\\b" ->
    ("D", ["b"], work/D/b); relative paths start at cwd (the parts below drive:\\)."""
    path = path.replace('"', "")
    m = re.match(r"([A-Za-z]):(.*)", path)
    if m:
        drive, path = m[1].upper(), m[2]
    parts = [] if path.startswith(("\\", "/")) else list(cwd)
    for p in re.split(r"[\\/]+", path):
        if p == "..":
            parts = parts[:-1]
        elif p not in ("", "."):
            parts.append(p)
    return drive, parts, Path(work, drive, *parts)


class Host:
    def __init__(self, dev):
        self.dev, self.name, self.win = dev, dev.name, dev.kind == "winhost"
        o = dev.opts
        self.login, self.password = o.get("login", "user"), o.get("password", "")
        self.work = dev.work
        if self.win:
            for d in o.get("drives", "C,D").split(","):
                (self.work / d.strip().upper()).mkdir(parents=True, exist_ok=True)
        flavour = BIN / ("win" if self.win else "lin")
        self.env = dict(os.environ, PATH=f"{flavour}:{BIN}:{os.environ.get('PATH', '/usr/bin:/bin')}",
                        IRUNNER_HOST=self.name, IRUNNER_WORK=str(self.work),
                        IRUNNER_DATA_ADDR=o.get("data", "127.0.0.1"),
                        IRUNNER_MASK=o.get("mask", "255.0.0.0"))
        if not self.win:
            self.env.update(HOME=str(self.work), USER=self.login, LOGNAME=self.login)
        self.sessions = set()
        self.listener = listen(dev.address, 23, self.serve, self.name)

    def serve(self, sock):
        s = Session(self, TelnetConn(sock))
        self.sessions.add(s)
        try:
            s.run()
        finally:
            groups = s.hangup()
            self.sessions.discard(s)
            if groups:
                time.sleep(1)
                Session.kill(groups, signal.SIGKILL)

    def close(self):
        self.listener.close()
        groups = [g for s in list(self.sessions) for g in s.hangup()]
        if groups:
            time.sleep(0.5)
            Session.kill(groups, signal.SIGKILL)


def start(dev):
    return Host(dev)


class Session:
    """One telnet login: a shell with its own current folder."""

    def __init__(self, host, conn):
        self.h, self.c = host, conn
        self.proc = self.master = self.slave = None
        self.groups = set()          # process groups started here, ended at hang-up
        self.drive, self.cwd = "C", {}  # Windows: current drive, folder parts per drive
        self.dir = host.work         # Linux: current folder

    # ---- login and prompt -------------------------------------------------
    def run(self):
        h, c = self.h, self.c
        c.send("Welcome to Microsoft Telnet Service \n\n" if h.win else "Debian GNU/Linux 12\n\n")
        while True:
            c.send("login: " if h.win else f"{h.name} login: ")
            user = c.readline()
            if user is None:
                return
            if not user.strip():
                continue
            c.send("password: " if h.win else "Password: ")
            password = c.readline(echo=False)
            if password is None:
                return
            if (user.strip(), password) == (h.login, h.password):
                break
            log(h.name, f"login refused: {user!r}")
            c.send("\nLogin Failed\n\n" if h.win else "\nLogin incorrect\n")
        log(h.name, f"login {user.strip()}")
        while True:
            c.send(self.prompt())
            line = c.readline()
            if line is None:
                return
            line = line.strip()
            if line:
                log(h.name, f"cmd: {line}")
                if (self.win_line(line) if h.win else self.lin_line(line)) is EXIT:
                    return
                if h.win:
                    c.send("\n")     # cmd leaves a blank line before the next prompt

    def prompt(self):
        if self.h.win:
            return f"{self.drive}:\\" + "\\".join(self.cwd.get(self.drive, [])) + ">"
        try:
            shown = "~" + ("/" + str(self.dir.relative_to(self.h.work)) if self.dir != self.h.work else "")
        except ValueError:
            shown = str(self.dir)
        return f"{self.h.login}@{self.h.name}:{shown}$ "

    # ---- Linux flavour ----------------------------------------------------
    def lin_line(self, line):
        if line in ("exit", "logout"):
            return EXIT
        m = re.fullmatch(r"cd(?:\s+(\S+))?", line)
        if not m:
            return self.run_command(line, self.dir)
        arg = m[1] or "~"
        target = self.h.work / arg[2:] if arg.startswith("~/") else self.h.work if arg == "~" else self.dir / arg
        if target.is_dir():
            self.dir = Path(os.path.normpath(target))
        else:
            self.c.send(f"-bash: cd: {m[1]}: No such file or directory\n")

    # ---- Windows flavour --------------------------------------------------
    def path(self, p):
        return win_to_local(self.h.work, p, self.drive, self.cwd.get(self.drive, []))

    def show(self, drive, parts):
        return f"{drive}:\\" + "\\".join(parts)

    def win_line(self, line):
        c = self.c
        if re.fullmatch(r"[A-Za-z]:", line):
            if (self.h.work / line[0].upper()).is_dir():
                self.drive = line[0].upper()
            else:
                c.send("The system cannot find the drive specified.\n")
            return
        m = re.match(r"(cd|chdir|md|mkdir|del|erase|echo|exit|cls)(?=$|[\s\\.])\s?(.*)", line, re.I)
        if not m:
            return self.win_run(line)
        cmd, arg = m[1].lower(), m[2].strip()
        if cmd == "exit":
            return EXIT
        if cmd in ("cd", "chdir"):
            switch = re.match(r"/d\s+", arg, re.I)
            arg = arg[switch.end():] if switch else arg
            drive, parts, local = self.path(arg) if arg else (self.drive, self.cwd.get(self.drive, []), None)
            if not arg:
                c.send(self.show(drive, parts) + "\n")
            elif local.is_dir():
                self.cwd[drive] = parts
                self.drive = drive if switch else self.drive
            else:
                c.send("The system cannot find the path specified.\n")
        elif cmd in ("md", "mkdir"):
            for a in re.findall(r'"[^"]*"|\S+', arg):
                try:       # another login may make it at the same moment
                    self.path(a)[2].mkdir(parents=True)
                except FileExistsError:
                    c.send(f"A subdirectory or file {a} already exists.\n")
        elif cmd in ("del", "erase"):
            for a in re.findall(r'"[^"]*"|[^\s/]\S*', arg):   # skips switches such as /q
                drive, parts, local = self.path(a)
                found = [f for f in local.parent.glob(local.name) if f.is_file()] if local.parent.is_dir() else []
                for f in found:
                    f.unlink()
                if not found:
                    c.send(f"Could Not Find {self.show(drive, parts)}\n")
        elif cmd == "echo":
            r = re.match(r'(.*?)\s*(>>?)\s*("[^"]*"|\S+)\s*$', arg)
            if not r:
                c.send((arg or "ECHO is on.") + "\n")
                return
            local = self.path(r[3])[2]
            if not local.parent.is_dir():
                c.send("The system cannot find the path specified.\n")
                return
            with open(local, "a" if r[2] == ">>" else "w", newline="") as f:
                f.write(r[1] + "\r\n")

    def win_run(self, line):
        """Runs a cmd line through sh: Windows quoting, mapped redirects and program names."""
        out, start, redirect = [], True, False
        for tok in re.findall(r'&&|\|\||>>|[|<>&]|(?:"[^"]*"|[^\s"|<>&])+', line):
            if re.fullmatch(r"&&|\|\||>>|[|<>&]", tok):
                out.append(";" if tok == "&" else tok)
                start, redirect = tok in ("|", "&", "&&", "||"), tok in (">", ">>", "<")
                continue
            word = tok.replace('"', "")
            if redirect:
                word = str(self.path(word)[2])
            elif start:
                found = self.find_program(word)
                if not found:
                    self.c.send(f"'{word}' is not recognized as an internal or external command,\n"
                                "operable program or batch file.\n")
                    return
                word = found
            out.append(shlex.quote(word))
            start = redirect = False
        local = Path(self.h.work, self.drive, *self.cwd.get(self.drive, []))
        return self.run_command(" ".join(out), local)

    def find_program(self, word):
        name = re.split(r"[\\/]", word)[-1]
        names = [name] + [name[:-len(e)] for e in WIN_EXTS if name.lower().endswith(e)]
        for n in names:
            found = shutil.which(n, path=self.h.env["PATH"])
            if found:
                return found

    # ---- running a command in a pty ---------------------------------------
    def run_command(self, cmd, cwd):
        master, slave = os.openpty()
        os.set_blocking(master, False)
        if self.h.win:       # a Windows console echoes only what a program reads; iperf reads none
            attrs = termios.tcgetattr(slave)
            attrs[3] &= ~termios.ECHO
            termios.tcsetattr(slave, termios.TCSANOW, attrs)
        try:
            proc = subprocess.Popen(["/bin/sh", "-c", cmd], stdin=slave, stdout=slave, stderr=slave,
                                    cwd=cwd, env=self.h.env, start_new_session=True)
        except OSError as e:
            os.close(master), os.close(slave)
            self.c.send(f"{e}\n")
            return
        self.groups.add(proc.pid)
        with self.c.cond:
            self.proc, self.master, self.slave, self.interrupted = proc, master, slave, False
            self.c.sink = self.to_command
        try:
            while True:
                ready = select.select([master], [], [], 0.1)[0]
                data = b""
                if ready:
                    try:
                        data = os.read(master, 65536)
                    except BlockingIOError:
                        continue
                    except OSError:       # EIO: nothing left
                        pass
                if data:
                    self.c.send(data)
                elif proc.poll() is not None:
                    break
        finally:
            time.sleep(0.02)              # let the tty take in the last input
            with self.c.cond:
                self.c.sink = None
                leftover = self.unread_input(slave)
                self.c.buf[:0] = leftover
                self.proc = None
                os.close(master), os.close(slave)
            if not self.kill([proc.pid], 0):     # nothing of it left running
                self.groups.discard(proc.pid)
        if self.interrupted:
            self.c.send("\n")

    def unread_input(self, slave):
        """What was typed to the command but not read, as a shell gets it back."""
        try:
            attrs = termios.tcgetattr(slave)
            attrs[3] &= ~(termios.ICANON | termios.ECHO)
            attrs[6][termios.VMIN] = attrs[6][termios.VTIME] = 0
            termios.tcsetattr(slave, termios.TCSANOW, attrs)
            os.set_blocking(slave, False)
            data = b""
            while chunk := os.read(slave, 4096):
                data += chunk
            return data.replace(b"\n", b"\r")
        except OSError:
            return b""

    def to_command(self, data):
        """Input while a command runs (called under the connection's lock)."""
        if data is None:                  # client gone: hang up
            self.kill([self.proc.pid], signal.SIGHUP)
            return
        for part in re.split(b"(\x03)", data):
            if part == b"\x03":
                termios.tcflush(self.slave, termios.TCIFLUSH)   # as a tty does on ^C
                self.c.send(b"^C")
                self.interrupted = True
                self.kill([self.proc.pid], signal.SIGINT)
            elif part:
                try:
                    os.write(self.master, part)
                except OSError:           # terminal full: dropped, as a tty drops it
                    pass

    @staticmethod
    def kill(groups, sig):
        """Signals process groups; True if any still existed."""
        alive = False
        for g in groups:
            try:
                os.killpg(g, sig)
                alive = True
            except (ProcessLookupError, PermissionError):
                pass
        return alive

    def hangup(self):
        """Hangs up the line: SIGHUP to what this login started; returns those groups."""
        self.c.close()
        groups = list(self.groups)
        self.kill(groups, signal.SIGHUP)
        return groups
