"""Stand-in for a standard protocol scale (a device, not the program's code): answers 0x48 on
standard input with 2 bytes, flags (0x80 stable, 0x40 zero, 0x20 net) and the division, and 0x45
with the weight in 2 bytes, low first, sign in bit 7 of the second; FF FF for error 21. Run behind
a pty by socat. Usage: scale_stndr.py STATEFILE, whose words set weight (an integer in
divisions), division, stable (1/0), net (1/0) and error (1 for error 21)."""
import os, sys
import state

DEFAULTS = {"weight": "1234", "division": "1", "stable": "1", "net": "0", "error": "0"}

while True:
    for byte in os.read(0, 64):
        s = state.read(sys.argv[1], DEFAULTS)
        w = int(s["weight"])
        if byte == 0x48:
            flags = (0x80 if s["stable"] == "1" else 0) | (0x40 if w == 0 else 0) | (0x20 if s["net"] == "1" else 0)
            os.write(1, bytes([flags, int(s["division"])]))
        elif byte == 0x45:
            os.write(1, b"\xff\xff" if s["error"] == "1" else (abs(w) | (0x8000 if w < 0 else 0)).to_bytes(2, "little"))
