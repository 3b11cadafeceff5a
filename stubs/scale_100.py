"""Stand-in for a protocol 100 or 1C scale (a device, not the program's code), on a serial line
(standard input and output, behind a pty by socat) or on the network (a TCP server).
Frames: F8 55 CE, body length (2 bytes, low first), body (command, data), sum of the body bytes
(2 bytes, low first). Answers, as the search and the driver Scales.ScalesSyrifenLocal read them:
A0 -> 10 (a scale); 90 -> 50 serial number; 00 -> 01 scale info (serial number, protocol byte,
interface byte); 20 -> 21 name; 23 -> 24 weight (int32, division, stable, net), or 28 with the
error code while there is one.
Usage: scale_100.py STATEFILE [ADDRESS:PORT]; the state file's words set sn, name (no spaces),
protocol (100 or 1c), interface (0 RS232, 1 USB, 2 Ethernet, 3 Wi-Fi), weight (an integer in
divisions), division, stable (1/0), net (1/0) and error (0, or the scale's error code)."""
import os, socketserver, sys
import state

DEFAULTS = {"sn": "12345", "name": "Scale-100", "protocol": "100", "interface": "0", "weight": "1234",
            "division": "1", "stable": "1", "net": "0", "error": "0"}


def frame(body):
    s = sum(body) & 0xFFFF
    return b"\xf8\x55\xce" + len(body).to_bytes(2, "little") + bytes(body) + s.to_bytes(2, "little")


def answer(command):
    s = state.read(sys.argv[1], DEFAULTS)
    sn = int(s["sn"]).to_bytes(4, "little", signed=True)
    if command == 0xA0:
        return frame(b"\x10" + bytes(6))
    if command == 0x90:
        return frame(b"\x50" + sn)
    if command == 0x00:
        info = bytearray(27)
        info[0] = 0x01
        info[6:10] = sn
        info[10] = 0 if s["protocol"].lower() == "1c" else 1
        info[17] = int(s["interface"])
        return frame(info)
    if command == 0x20:
        return frame(b"\x21" + s["name"].encode())
    if command == 0x23:
        if s["error"] != "0":
            return frame(bytes([0x28, int(s["error"])]))
        return frame(b"\x24" + int(s["weight"]).to_bytes(4, "little", signed=True) +
                     bytes([int(s["division"]), int(s["stable"]), int(s["net"])]))
    return None


def serve(read, write):
    """Answers frames until the input ends; bytes outside a frame are skipped."""
    while True:
        if read(1) != b"\xf8" or read(1) != b"\x55" or read(1) != b"\xce":
            continue
        length = int.from_bytes(read(2), "little")
        body, check = read(length), read(2)
        reply = answer(body[0]) if body and sum(body) & 0xFFFF == int.from_bytes(check, "little") else None
        if reply:
            write(reply)


def read_exactly(recv, n):
    data = b""
    while len(data) < n:
        part = recv(n - len(data))
        if not part:
            raise EOFError
        data += part
    return data


class Client(socketserver.BaseRequestHandler):
    def handle(self):
        try:
            serve(lambda n: read_exactly(self.request.recv, n), self.request.sendall)
        except (EOFError, OSError):
            pass


if len(sys.argv) > 2:
    address, port = sys.argv[2].rsplit(":", 1)
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    socketserver.ThreadingTCPServer((address, int(port)), Client).serve_forever()
else:
    serve(lambda n: read_exactly(lambda k: os.read(0, k), n), lambda data: os.write(1, data))
