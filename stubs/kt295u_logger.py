#!/usr/bin/env python3
"""Stand-in for the KT295U data logger on its USB virtual COM port (not the real device).

Opens a pseudo-terminal pair, prints the port's path (/dev/pts/N) as its first line and
answers the frames that DrameTor's KT295UComm.Cmd sends, from an image file of 168 bytes:
serial number 8, register image 96, adjust values 32, trial values 32.  Writes change the
values it holds while it runs.  Runs until its standard input closes or it is stopped.

    python3 stubs/kt295u_logger.py IMAGE
"""
import os
import select
import sys
import tty

# SensorOffsetBase's sensor number -> slot in the 32 bytes
# (internal temperature, internal humidity, external temperature, external humidity, x, y, z)
SLOT = [0, 2, 1, 3, 4, 5, 6]


def bcc(data):
    value = 0
    for b in data:
        value ^= b
    return value


def frame(body):
    head = bytes([len(body) & 0xFF, len(body) >> 8])
    return bytes([0x01]) + head + body + bytes([bcc(head + body)])


class Logger:
    def __init__(self, image):
        self.serial = image[0:8]
        self.registers = image[8:104]
        adjust, trial = bytearray(image[104:136]), bytearray(image[136:168])
        self.reads = {0x50: (b"GETSENSORADJUSTVALUE", adjust), 0x54: (b"CURCorrecte", trial)}
        self.writes = {0x52: (b"SETSENSORADJUSTVALUE", adjust), 0x56: (b"CURCorrecte", trial)}

    def answer(self, cmd):
        """Answer body (status + data) for one command, or None for no answer."""
        code, args = cmd[0], cmd[1:]
        if code == 0x48 and len(args) == 1:
            return b"\x00" + self.serial[:args[0]]
        if code == 0x46 and len(args) == 2:
            return b"\x00" + self.registers[args[0]:args[0] + args[1]]
        if code in self.reads and args == self.reads[code][0]:
            return b"\x00" + bytes(self.reads[code][1])
        if code in self.writes and args[5:] == self.writes[code][0] and args[0] < len(SLOT):
            if sum(args[1:5]) & 0xFF:
                return b"\x01"
            start = SLOT[args[0]] * 4
            self.writes[code][1][start:start + 4] = bytes(args[1:4]) + b"\x00"
            return b"\x00"
        return None


def main():
    with open(sys.argv[1], "rb") as f:
        image = f.read()
    if len(image) != 168:
        sys.exit("image must be 168 bytes")
    logger = Logger(image)

    master, slave = os.openpty()
    tty.setraw(master)
    tty.setraw(slave)
    print(os.ttyname(slave), flush=True)

    buffer = b""
    stdin = sys.stdin.fileno()
    while True:
        ready, _, _ = select.select([master, stdin], [], [])
        if stdin in ready and not os.read(stdin, 1024):
            break
        if master not in ready:
            continue
        buffer += os.read(master, 1024)
        while True:
            start = buffer.find(b"\x01")
            if start < 0:
                buffer = b""
                break
            buffer = buffer[start:]
            if len(buffer) < 3:
                break
            length = buffer[1] | (buffer[2] << 8)
            if len(buffer) < length + 4:
                break
            cmd, check = buffer[3:3 + length], buffer[3 + length]
            if bcc(buffer[1:3] + cmd) != check:
                buffer = buffer[1:]
                continue
            buffer = buffer[4 + length:]
            body = logger.answer(cmd)
            if body is not None:
                os.write(master, frame(body))


if __name__ == "__main__":
    main()
