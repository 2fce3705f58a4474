#!/usr/bin/env python3
"""Stand-in for the board's bootloader on a USB serial port (VID 0483, PID 5740).

It answers what src/SerialProgrammer/XModem.cs and UpdateProcess.cs send, on a
pseudo-terminal linked to the port name, and registers that port in Mono's
registry folder ($MONO_REGISTRY_PATH) as Windows does for a plugged-in device.
Usage: device.py PORT IMAGE_FILE [FLASH_SIZE]"""
import os, pty, shutil, signal, sys, time, tty

SOH, EOT, ACK, NAK = 0x01, 0x04, 0x06, 0x15
port, image = sys.argv[1], sys.argv[2]
flash = int(sys.argv[3]) if len(sys.argv) > 3 else 64 * 1024
key = os.path.join(os.environ.get("MONO_REGISTRY_PATH", os.path.expanduser("~/.mono/registry")), "LocalMachine",
                   "system", "currentcontrolset", "enum", "usb", "vid_0483&pid_5740", os.path.basename(port).lower())
master, slave = pty.openpty()
tty.setraw(slave)


def read(n):
    data = b""
    while len(data) < n:
        data += os.read(master, n - len(data))
    return data


def serve():
    image_bytes, packet = bytearray(), 1
    while True:
        cmd = read(1)[0]
        reply = b""
        if cmd == ord("c"):
            reply = bytes([ACK])
        elif cmd == ord("s"):
            echo = read(3)
            size, image_bytes, packet = int.from_bytes(echo, "big"), bytearray(), 1
            reply = echo + bytes([ACK, NAK] if size <= flash else [NAK])
        elif cmd == SOH:
            n, inverse, data, checksum = *read(2), read(128), read(1)[0]
            if n + inverse != 255 or sum(data) % 256 != checksum:
                reply = bytes([NAK])
            elif n == packet % 256:
                time.sleep(0.01)  # writing the packet to flash takes time, as on the board
                image_bytes += data
                packet += 1
                reply = bytes([ACK])
            else:
                reply = bytes([ACK if n == (packet - 1) % 256 and image_bytes else NAK])
        elif cmd == EOT:  # as a plain XModem receiver, it takes EOT as the end of the image
            with open(image, "wb") as f:
                f.write(image_bytes)
            reply = bytes([ACK, ACK])
        os.write(master, reply)


signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
os.symlink(os.ttyname(slave), port)
try:
    os.makedirs(os.path.join(key, "device parameters"), exist_ok=True)
    with open(os.path.join(key, "device parameters", "values.xml"), "w") as f:
        f.write('<values><value name="PortName" type="string">%s</value></values>' % port)
    print("device on", port, flush=True)
    serve()
except KeyboardInterrupt:
    pass
finally:
    shutil.rmtree(key, ignore_errors=True)
    os.remove(port)
