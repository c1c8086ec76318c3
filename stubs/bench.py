#!/usr/bin/python3
"""Launcher of the bench stand-ins, for running iRunner on one machine.

    /usr/bin/python3 stubs/bench.py start [CONF] [--root DIR]   background; returns once all listen
    /usr/bin/python3 stubs/bench.py stop [--root DIR]
    /usr/bin/python3 stubs/bench.py status [--root DIR]
    /usr/bin/python3 stubs/bench.py run [CONF] [--root DIR]     foreground, Ctrl-C stops

CONF (default stubs/bench.conf) has one stand-in a line: NAME KIND ADDRESS key=value...
ROOT (default /tmp/irunner-bench) holds bench.pid, bench.log and the work folders
(a relative work=, default the NAME, is ROOT/work).
"""
import argparse
import importlib
import os
import shlex
import signal
import subprocess
import sys
import tempfile
import time
from dataclasses import dataclass, field
from pathlib import Path

HERE = Path(__file__).resolve().parent
sys.dont_write_bytecode = True    # no __pycache__ in the checkout
sys.path.insert(0, str(HERE))
from common import check_address, log  # noqa: E402

# Extension point: kind -> module stubs/<module>.py. The module has start(dev), which
# starts the stand-in for one conf line (threads, e.g. common.listen(dev.address, port,
# handler), or a subprocess), returns once it listens, and returns an object with
# close() (or None). dev is a Device below. To add a kind: write the module, add a
# line here, add its lines to bench.conf.
KINDS = {
    "winhost": "host",
    "linhost": "host",
    "licence": "licence",
    "jfw": "atten",
    "afx": "atten",
    "nps": "nps",
    "ftp": "ftp",
}


@dataclass
class Device:
    name: str
    kind: str
    address: str
    opts: dict = field(default_factory=dict)   # the key=value fields, less work=
    work: Path = None                          # its own folder, created
    root: Path = None


def read_conf(path, root):
    devices = []
    for n, line in enumerate(Path(path).read_text().splitlines(), 1):
        words = shlex.split(line, comments=True)
        if not words:
            continue
        if len(words) < 3 or not all("=" in w for w in words[3:]):
            sys.exit(f"{path}:{n}: want NAME KIND ADDRESS key=value...")
        name, kind, address = words[:3]
        if kind not in KINDS:
            sys.exit(f"{path}:{n}: unknown kind {kind} (known: {', '.join(KINDS)})")
        try:
            check_address(address)
        except ValueError as e:
            sys.exit(f"{path}:{n}: {e}")
        opts = dict(w.split("=", 1) for w in words[3:])
        work = root / opts.pop("work", name)        # an absolute work= stays as it is
        devices.append(Device(name, kind, address, opts, work, root))
    return devices


def run(conf, root, ready_fd=None):
    """Starts every stand-in of conf, writes ROOT/bench.pid and waits for SIGTERM/SIGINT."""
    running = []
    pidfile = root / "bench.pid"
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    # A shell that starts the bench in the background ignores SIGINT and SIGQUIT, and the hosts'
    # commands would inherit that: Ctrl-C must reach them.
    signal.signal(signal.SIGINT, signal.default_int_handler)
    signal.signal(signal.SIGQUIT, signal.SIG_DFL)
    try:
        for dev in read_conf(conf, root):
            dev.work.mkdir(parents=True, exist_ok=True)
            running.append(importlib.import_module(KINDS[dev.kind]).start(dev))
            log(dev.name, f"{dev.kind} on {dev.address}, work {dev.work}")
        pidfile.write_text(f"{os.getpid()}\n")
        if ready_fd is not None:
            os.write(ready_fd, b"ok\n")
            os.close(ready_fd)
        log("bench", f"{len(running)} stand-ins running, pid {os.getpid()}")
        while True:
            signal.pause()
    except KeyboardInterrupt:
        pass
    finally:
        for r in reversed(running):
            if r is not None:
                r.close()
        if pidfile.exists() and pidfile.read_text().strip() == str(os.getpid()):
            pidfile.unlink()
        log("bench", "stopped")


def running_pid(root):
    try:
        pid = int((root / "bench.pid").read_text())
        os.kill(pid, 0)
        return pid
    except (OSError, ValueError):
        return None


def start(conf, root):
    pid = running_pid(root)
    if pid:
        sys.exit(f"bench already running (pid {pid}); stop it first: {sys.argv[0]} stop --root {root}")
    logfile = root / "bench.log"
    r, w = os.pipe()
    with open(logfile, "w") as out:
        child = subprocess.Popen(
            [sys.executable, __file__, "run", str(conf), "--root", str(root), "--ready-fd", str(w)],
            stdin=subprocess.DEVNULL, stdout=out, stderr=out,
            pass_fds=[w], start_new_session=True)
    os.close(w)
    with os.fdopen(r) as ready:
        ok = ready.read() == "ok\n"     # EOF comes at "ok" or when the child dies
    if not ok:
        child.wait()
        sys.exit(f"bench failed to start; {logfile}:\n" + "".join(logfile.read_text().splitlines(True)[-15:]))
    print(f"bench started (pid {child.pid}); log {logfile}")


def stop(root):
    pid = running_pid(root)
    if not pid:
        print("bench not running")
        return
    os.kill(pid, signal.SIGTERM)
    for _ in range(100):
        if running_pid(root) != pid:
            break
        time.sleep(0.1)
    else:
        os.kill(pid, signal.SIGKILL)
        (root / "bench.pid").unlink(missing_ok=True)
    print(f"bench stopped (pid {pid})")


def main():
    p = argparse.ArgumentParser(description="Bench stand-ins for running iRunner on one machine.")
    p.add_argument("command", choices=["start", "stop", "status", "run"])
    p.add_argument("conf", nargs="?", default=HERE / "bench.conf")
    p.add_argument("--root", default=Path(tempfile.gettempdir()) / "irunner-bench")
    p.add_argument("--ready-fd", type=int, help=argparse.SUPPRESS)
    a = p.parse_args()
    root = Path(a.root).resolve()
    root.mkdir(parents=True, exist_ok=True)
    conf = Path(a.conf).resolve()
    if a.command == "run":
        run(conf, root, a.ready_fd)
    elif a.command == "start":
        start(conf, root)
    elif a.command == "stop":
        stop(root)
    else:
        pid = running_pid(root)
        print(f"bench running (pid {pid})" if pid else "bench not running")
        sys.exit(0 if pid else 1)


if __name__ == "__main__":
    main()
