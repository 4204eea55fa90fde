#!/usr/bin/env python3
"""Simulated servo drive: a stand-in for the real drive on its USB virtual COM port.

It serves the master end of a pseudo-terminal; the slave end is what the program opens
(stubs/drive.sh links it as /dev/ttyACM* and writes the registry value). It answers the
64-byte frames of protocol V2 (or of V1 with --v1; each drive speaks one version and
ignores frames of the other) and keeps its own state, so a value written is read back.

Extension hook
--------------
This core holds the framing, the state (Drive) and one dispatch table per protocol
version: drive.handlers[version][command byte] = handler(drive, frame) -> reply or None.
  frame  the 64 received bytes (use u8/u16/u32/i32(frame, offset) to read fields)
  reply  bytes placed from offset 4 of a reply frame that echoes the command byte (the
         core pads it to 60 bytes); None sends nothing (fire-and-forget commands)
Drive commands (V1 0x50, V2 0x40 and 0x41) have one more table shared by both versions:
drive.drvcmds[DrvCmd] = handler(drive, frame, data1, data2) -> (data1, data2[, data3])
or None; the core echoes DrvCmd.
Each area lives in its own module beside this file with a function register(drive) that
fills the tables (drive.on(version, cmd, handler), drive.on_drvcmd(code, handler)), adds
its state (drive.state is a free dict for that) and may add periodic work with
drive.every(seconds, fn(drive)). Modules named in AREAS are imported when present,
in order, so a later module may replace an earlier handler. drive.send(cmd, payload)
sends an unsolicited frame; drive.log(text) sends a drive log frame.
"""
import argparse
import importlib
import os
import select
import signal
import struct
import sys
import threading
import time
import traceback
import tty

FRAME = 64
HEADER = 0xAA
LENGTH = FRAME - 2

AREAS = ["basic", "ethercat_jobs", "motordb", "autotuning"]


def u8(f, o):
	return f[o]


def u16(f, o):
	return struct.unpack_from("<H", f, o)[0]


def u32(f, o):
	return struct.unpack_from("<I", f, o)[0]


def i32(f, o):
	return struct.unpack_from("<i", f, o)[0]


def cstr(text, size):
	"""NUL-terminated UTF-8 text in a field of size bytes."""
	b = text.encode("utf-8")[:size - 1]
	return b + b"\0" * (size - len(b))


class Drive:
	def __init__(self, version, fd):
		self.version = version
		self.fd = fd
		self.handlers = {1: {}, 2: {}}
		self.drvcmds = {}
		self.state = {}
		self.timers = []
		self.lock = threading.Lock()
		self.verbose = False
		self.log_no = 0
		self.start = time.monotonic()	# the drive's clock: log stamps and the time request

	# registration
	def on(self, version, cmd, handler):
		self.handlers[version][cmd] = handler

	def on_drvcmd(self, code, handler):
		self.drvcmds[code] = handler

	def every(self, seconds, fn):
		self.timers.append([seconds, time.monotonic() + seconds, fn])

	# output
	def frame(self, cmd, payload=b"", version=None):
		payload = bytes(payload)[:FRAME - 4]
		return bytes([HEADER, LENGTH, version or self.version, cmd]) + payload + b"\0" * (FRAME - 4 - len(payload))

	def write(self, data):
		with self.lock:
			os.write(self.fd, data)

	def send(self, cmd, payload=b""):
		self.write(self.frame(cmd, payload))

	def log(self, text, level=3):
		"""Sends text as drive log frames (V1 0x40, V2 0x10), split over frames as the host joins them."""
		data = text.encode("utf-8")
		chunks = [data[i:i + 50] for i in range(0, len(data), 50)] or [b""]
		ms = int((time.monotonic() - self.start) * 1000) & 0xFFFFFFFF
		self.log_no = (self.log_no + 1) & 0x0F	# the parts of one message share No
		for n, chunk in enumerate(chunks):
			info = 0x80 | self.log_no | (0x40 if n + 1 < len(chunks) else 0)
			self.send(0x40 if self.version == 1 else 0x10,
				struct.pack("<BBI", info, level, ms) + chunk + b"\0")

	# input
	def dispatch(self, frame):
		if frame[2] != self.version:
			return None
		handler = self.handlers[self.version].get(frame[3])
		if handler is None:
			if self.verbose:
				print("simdrive: no handler for v%d 0x%02X" % (frame[2], frame[3]), file=sys.stderr)
			return None
		reply = handler(self, frame)
		if reply is None:
			return None
		return self.frame(frame[3], reply)

	def drive_command(self, frame):
		"""DRVCMD layout: DrvCmd u8 @4, Data1 u16 @5, Data2 u32 @7, reply Data3 u32 @11."""
		handler = self.drvcmds.get(frame[4])
		if handler is None:
			return None
		res = handler(self, frame, u16(frame, 5), u32(frame, 7))
		if res is None:
			return None
		res = tuple(res) + (0,) * (3 - len(res))
		return struct.pack("<BHII", frame[4], res[0] & 0xFFFF, res[1] & 0xFFFFFFFF, res[2] & 0xFFFFFFFF)

	def run(self):
		buf = b""
		while True:
			now = time.monotonic()
			timeout = min([t[1] for t in self.timers], default=now + 1) - now
			r, _, _ = select.select([self.fd], [], [], max(0, timeout))
			if r:
				try:
					buf += os.read(self.fd, 4096)
				except OSError:
					time.sleep(0.05)		# no slave open at the moment
					continue
				while len(buf) >= FRAME:
					i = buf.find(bytes([HEADER]))
					if i < 0:
						buf = b""
						break
					buf = buf[i:]
					if len(buf) < FRAME:
						break
					if buf[1] != LENGTH:
						buf = buf[1:]
						continue
					frame, buf = buf[:FRAME], buf[FRAME:]
					try:
						reply = self.dispatch(frame)
					except Exception:		# a faulty handler must not stop the drive
						traceback.print_exc()
						reply = None
					if reply:
						self.write(reply)
			now = time.monotonic()
			for t in self.timers:
				if t[1] <= now:
					t[1] = now + t[0]
					t[2](self)


def load_areas(drive):
	here = os.path.dirname(os.path.abspath(__file__))
	sys.path.insert(0, here)
	for name in AREAS:
		if os.path.exists(os.path.join(here, name + ".py")):
			importlib.import_module(name).register(drive)


def main():
	ap = argparse.ArgumentParser(description=__doc__.split("\n")[0])
	ap.add_argument("--v1", action="store_true", help="speak protocol V1 instead of V2")
	ap.add_argument("--link", help="symlink to create to the pty slave (e.g. /dev/ttyACM9)")
	ap.add_argument("--verbose", action="store_true")
	args = ap.parse_args()

	master, slave = os.openpty()
	tty.setraw(slave)	# no echo/line discipline while the host has not opened the port
	name = os.ttyname(slave)
	drive = Drive(1 if args.v1 else 2, master)
	drive.verbose = args.verbose
	load_areas(drive)
	if args.link:
		if os.path.lexists(args.link):
			os.unlink(args.link)
		os.symlink(name, args.link)
	print(name, flush=True)
	signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
	try:
		drive.run()
	except KeyboardInterrupt:
		pass
	finally:
		if args.link and os.path.islink(args.link):
			os.unlink(args.link)


if __name__ == "__main__":
	main()
