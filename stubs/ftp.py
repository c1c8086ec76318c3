"""The bench's FTP log server, for running iRunner on one machine.

Kind "ftp": not a stand-in but Debian's pyftpdlib (python3-pyftpdlib), run as
`/usr/bin/python3 -m pyftpdlib -i ADDRESS -p 21 -u LOGIN -P PASSWORD -d WORK -w`,
its log in ROOT/NAME.log. WORK is the FTP root; the folders named in `folders`
are made in it at start (the lcs_node destination folder: MakeDirectory needs the
parent folder to exist).

Settings (bench.conf): login, password, folders (comma separated, default none), work.
"""
import socket
import subprocess
import time


class Ftp:
    def __init__(self, dev):
        o = dev.opts
        for f in filter(None, o.get("folders", "").split(",")):
            (dev.work / f.strip()).mkdir(parents=True, exist_ok=True)
        self.out = open(dev.root / f"{dev.name}.log", "a")
        self.proc = subprocess.Popen(
            ["/usr/bin/python3", "-m", "pyftpdlib", "-i", dev.address, "-p", "21",
             "-u", o.get("login", "ftp"), "-P", o.get("password", ""), "-d", str(dev.work), "-w"],
            stdin=subprocess.DEVNULL, stdout=self.out, stderr=self.out)
        for _ in range(100):
            if self.proc.poll() is not None:
                raise RuntimeError(f"{dev.name}: pyftpdlib ended ({dev.root / (dev.name + '.log')})")
            try:
                socket.create_connection((dev.address, 21), 0.2).close()
                return
            except OSError:
                time.sleep(0.1)
        self.close()
        raise RuntimeError(f"{dev.name}: pyftpdlib does not listen on {dev.address}:21")

    def close(self):
        self.proc.terminate()
        try:
            self.proc.wait(5)
        except subprocess.TimeoutExpired:
            self.proc.kill()
        self.out.close()


def start(dev):
    return Ftp(dev)
