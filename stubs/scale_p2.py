"""Stand-in for a protocol 2 scale (a device, not the program's code): answers each 0x4A byte on
standard input with 5 bytes on standard output: flags (0x80 stable, 0x40 zero, 0x20 net), the
division code, the weight in 3 bytes, low first, sign in bit 7 of the last; FF FF 7F for error
21. Run behind a pty by socat. Usage: scale_p2.py STATEFILE, whose words set weight (an integer
in divisions), division (code byte), stable (1/0), net (1/0) and error (1 for error 21)."""
import os, sys
import state

DEFAULTS = {"weight": "1234", "division": "0", "stable": "1", "net": "0", "error": "0"}

while True:
    for byte in os.read(0, 64):
        if byte != 0x4A:
            continue
        s = state.read(sys.argv[1], DEFAULTS)
        w = int(s["weight"])
        flags = (0x80 if s["stable"] == "1" else 0) | (0x40 if w == 0 else 0) | (0x20 if s["net"] == "1" else 0)
        if s["error"] == "1":
            weight = b"\xff\xff\x7f"
        else:
            weight = bytearray(abs(w).to_bytes(3, "little"))
            weight[2] |= 0x80 if w < 0 else 0
        os.write(1, bytes([flags, int(s["division"])]) + bytes(weight))
