#!/usr/bin/env python3
"""Stand-in for the AT-command serial module that MibeVio configures.

It plays the module on a pseudo-terminal linked from PATH: usage
  python3 stubs/module.py PATH [SPEED]
SPEED is the speed it starts at (default 19200, its factory speed). It answers
only while the port is set to its own speed, and ignores what arrives at any
other. It echoes what it receives, then answers each CR-ended command:
AT, ATZ0 (factory settings, 19200), ATR1 (slave), ATC0 (flow control off),
ATL1 (9600) with OK, anything else with ERROR."""
import os
import pty
import sys
import termios
import tty

FACTORY = {"role": "master", "flow": "on", "speed": 19200}


def main(path, speed=19200):
    settings = dict(FACTORY, speed=int(speed))
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(path):
        os.remove(path)
    os.symlink(os.ttyname(slave), path)
    print("ready on %s at %d" % (path, settings["speed"]), flush=True)
    line = b""
    while True:
        data = os.read(master, 1024)
        if termios.tcgetattr(master)[5] != getattr(termios, "B%d" % settings["speed"]):
            line = b""
            continue
        os.write(master, data)
        line += data
        while b"\r" in line:
            command, line = line.split(b"\r", 1)
            command = command.strip().decode("ascii", "replace").upper()
            answer = "OK"
            if command == "ATZ0":
                settings = dict(FACTORY)
            elif command == "ATR1":
                settings["role"] = "slave"
            elif command == "ATC0":
                settings["flow"] = "off"
            elif command != "AT" and command != "ATL1":
                answer = "ERROR"
            os.write(master, ("\r\n%s\r\n" % answer).encode())
            if command == "ATL1":
                settings["speed"] = 9600
            print("%s %s role=%s flow=%s speed=%d" % (command, answer, settings["role"], settings["flow"], settings["speed"]), flush=True)


if __name__ == "__main__":
    main(*sys.argv[1:])
