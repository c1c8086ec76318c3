"""Shared by the logging PC's stand-in commands in stubs/bin/win (tshark, enable_ssh,
enable_rnd_ports, get_config, ddragon, tti_trace), for running iRunner on one machine:
maps a Windows path to the host's work folder, keeps the eNB state those scripts share
in $IRUNNER_WORK/enb.json, and ends a script with DONE or FAIL."""
import fcntl
import json
import os
import sys
from pathlib import Path

from host import win_to_local  # stubs/ is on sys.path: the command puts it there

WORK = Path(os.environ.get("IRUNNER_WORK", "."))
STATE = WORK / "enb.json"


def local(path):
    """The local Path of a Windows path; a relative one starts at the command's folder."""
    here = Path.cwd().resolve().relative_to(WORK.resolve()).parts
    return win_to_local(WORK, path, here[0], here[1:])[2]


def state():
    return json.loads(STATE.read_text()) if STATE.exists() else {}


def set_state(**kw):
    with open(STATE.with_suffix(".lock"), "w") as lock:   # other logins change it too
        fcntl.flock(lock, fcntl.LOCK_EX)
        tmp = STATE.with_suffix(f".{os.getpid()}")     # replaced whole: other logins read it too
        tmp.write_text(json.dumps(dict(state(), **kw), indent=1))
        tmp.replace(STATE)


def done(text):
    print(text + "\nDONE", flush=True)
    sys.exit(0)


def fail(text):
    print(text + "\nFAIL", flush=True)
    sys.exit(1)
