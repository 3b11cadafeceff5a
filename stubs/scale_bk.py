"""Stand-in for a BK scale (a device, not the program's code): streams weight lines on standard
output, 20 a second, as a BK scale does on its serial line at 9600 baud, e.g. "ST,GS 1.234 kg".
Run behind a pty by socat. Usage: scale_bk.py STATEFILE, whose words set
weight (as shown, 2 or 3 decimals, e.g. 1.234 or -0.50), unit (kg or g), stable (1/0),
net (1/0) and pause (1 stops the stream)."""
import os, sys, time
import state

DEFAULTS = {"weight": "1.234", "unit": "kg", "stable": "1", "net": "0", "pause": "0"}

while True:
    s = state.read(sys.argv[1], DEFAULTS)
    if s["pause"] != "1":
        line = "%s,%s %s %s\n" % ("ST" if s["stable"] == "1" else "US", "NT" if s["net"] == "1" else "GS",
                                  s["weight"], s["unit"])
        os.write(1, line.encode())
    time.sleep(0.05)
