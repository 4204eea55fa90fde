"""Simulated drive, EtherCAT option jobs beyond the core (basic.py): store/restore of the
parameters (0x1010/0x1011), value ranges checked on object writes, the memory map with the
"Event History Area" (diagnosis history ring) and the "F/W Download Area" (write enable, erase,
write, read back), packet timing with its statistics object 0x2023, and a stand-in for the
EtherCAT master that keeps the network in Operational. See simdrive.py for the hook."""
import random
import struct
import time

from simdrive import u8, u16, u32, cstr
import basic

# Memory map: name, location (1 = flash, erased in 64 KiB steps), address, length, map type
MEM_FLASH, MEM_EEPROM = 1, 2
MEMORY_MAP = [
	["Event History Area", MEM_EEPROM, 0x0000, 0x0200, 0],
	["F/W Download Area", MEM_FLASH, 0x08040000, 0x40000, 0],
]
BLOCK = 32

# Diagnosis history ring in the "Event History Area": 12-byte header (55 AA, version 2, storage
# type, size, storage offset, variable offset, item size, item count), then at the variable
# offset the entry count, newest slot and oldest slot, and from the storage offset the items
# (code u16, type u8 0 info / 1 warning / 2 error, time u64 in ns: since power-on, or since
# 2000-01-01 when above ten years).
HIST_VAROFS, HIST_STOROFS, HIST_ITEMSIZE, HIST_COUNT = 12, 16, 16, 16
HISTORY = [
	(0x0001, 0, 2 * 10**9),						# power-on, 2 s
	(0x0002, 0, 9 * 10**9),						# network in Operational, 9 s
	(0x8001, 1, 3725 * 10**9),					# warning after 1:02:05
	(0xFF23, 2, (24 * 3600 * 365 * 26) * 10**9),	# error with a calendar time (2026)
]

# Value ranges the drive checks on writes: (index, sub) -> (min, max); result codes as
# FormEditValue names them: 0x13 too big, 0x14 too small.
RANGES = {(0x6060, 0): (0, 10), (0x605A, 0): (0, 8), (0x6098, 0): (-4, 37)}
SAVE, LOAD = b"save", b"load"
# parameters kept by store (access bit 0x0100, listed by the parameters screen and its file)
BACKUP = [(0x605A, 0), (0x6081, 0), (0x6083, 0), (0x6084, 0), (0x6098, 0), (0x60FE, 2)]


def register(drive):
	st = drive.state
	# stand-in master: the network is up and the drive is in Operational
	drive.esc[0x130] = 0x08		# AL status: OP
	# statistics object of the packet timing screen
	subs = {0: ["Highest sub-index supported", basic.U8, 8, basic.R, bytes([0x11])],
		1: ["Command", basic.STR, 32, basic.RWA, b"\0\0\0\0"]}
	for sub, name in ((8, "DC missed packets"), (9, "DC overlapped packets"), (10, "DC timing average"),
			(11, "DC timing minimum"), (12, "DC timing maximum"), (15, "SM timing average"),
			(16, "SM timing minimum"), (17, "SM timing maximum")):
		subs[sub] = [name, basic.U16, 16, basic.R, b"\0\0"]
	drive.ecat[0x2023] = ("Packet timing", subs)
	for index, sub in BACKUP:
		drive.ecat[index][1][sub][3] |= 0x0100
	st["defaults"] = snapshot(drive)
	st["saved"] = snapshot(drive)
	st["mem"] = [bytearray(b"\xFF" * m[3]) for m in MEMORY_MAP]
	st["wren"] = [False] * len(MEMORY_MAP)
	st["pt"] = {"last": time.monotonic(), "cnt": 0, "dc": [], "sm": [], "missed": 0, "overlapped": 0}
	write_history(st["mem"][0])
	drive.ecat_hooks[(0x1010, 1)] = store
	drive.ecat_hooks[(0x1011, 1)] = restore
	drive.ecat_hooks[(0x2023, 1)] = timing_clear
	mem = {"info": mem_info, "read": mem_read, "wren": mem_write_enable, "erase": mem_erase, "write": mem_write}
	for v, cmds in ((1, {0x61: "info", 0x62: "read", 0x63: "wren", 0x64: "erase", 0x66: "write"}),
			(2, {0x31: "info", 0x32: "read", 0x33: "wren", 0x34: "erase", 0x35: "wait", 0x36: "write"})):
		for cmd, job in cmds.items():
			drive.on(v, cmd, mem.get(job, mem_erase_wait))
	drive.on(1, 0x95, ecat_write)
	drive.on(2, 0xB4, ecat_write)
	drive.on(1, 0x99, packet_timing)
	drive.on(2, 0xBA, packet_timing)


# --- parameters -----------------------------------------------------------------------------

def snapshot(drive):
	"""Values of the parameters (entries with the backup bit)."""
	return {(i, s): bytes(e[4]) for i, (_, subs) in drive.ecat.items() for s, e in subs.items() if e[3] & 0x0100}


def store(drive, index, sub):
	e = basic.ecat_entry(drive, index, sub)
	if bytes(e[4]) == SAVE:
		drive.state["saved"] = snapshot(drive)
	e[4] = struct.pack("<I", 1)		# reads back as "saves on command"


def restore(drive, index, sub):
	e = basic.ecat_entry(drive, index, sub)
	if bytes(e[4]) == LOAD:
		for (i, s), value in drive.state["defaults"].items():
			drive.ecat[i][1][s][4] = value
		drive.state["saved"] = dict(drive.state["defaults"])
	e[4] = struct.pack("<I", 1)


def ecat_write(drive, f):
	"""The core's object write, after the range check of RANGES."""
	index, sub, length = u16(f, 4), u8(f, 6), u16(f, 8)
	e = basic.ecat_entry(drive, index, sub)
	if (index, sub) in RANGES and e is not None:
		value = struct.unpack(basic.FMT[e[1]], bytes(f[10:10 + len(e[4])]).ljust(len(e[4]), b"\0"))[0]
		lo, hi = RANGES[(index, sub)]
		if not lo <= value <= hi:
			return struct.pack("<HBBH", index, sub, 0x13 if value > hi else 0x14, 0)
	return basic.ecat_write(drive, f)


# --- memory ---------------------------------------------------------------------------------

def write_history(mem):
	struct.pack_into("<BBHBBHBBBB", mem, 0, 0x55, 0xAA, 0, 2, 1, HIST_COUNT * HIST_ITEMSIZE,
		HIST_STOROFS, HIST_VAROFS, HIST_ITEMSIZE, HIST_COUNT)
	struct.pack_into("<BBB", mem, HIST_VAROFS, len(HISTORY), len(HISTORY) - 1, 0)
	for n, (code, typ, ns) in enumerate(HISTORY):
		struct.pack_into("<HBQ", mem, HIST_STOROFS + n * HIST_ITEMSIZE, code, typ, ns)


def area(drive, loc, addr):
	for n, m in enumerate(MEMORY_MAP):
		if m[1] == loc and m[2] <= addr < m[2] + m[3]:
			return n, m
	return None, None


def mem_reply(loc, addr, length, data=b""):
	return struct.pack("<BII", loc, addr, length) + bytes(data)


def mem_info(drive, f):
	idx = u8(f, 4)
	if idx >= len(MEMORY_MAP):
		return mem_reply(0, 0, 0)
	name, loc, addr, length, maptype = MEMORY_MAP[idx]
	return mem_reply(loc, addr, length) + bytes([maptype]) + cstr(name, 46)


def mem_read(drive, f):
	loc, addr, length = u8(f, 4), u32(f, 5), min(u32(f, 9), BLOCK)
	n, m = area(drive, loc, addr)
	if m is None:
		return mem_reply(loc, addr, 0)
	data = drive.state["mem"][n][addr - m[2]:addr - m[2] + length]
	return mem_reply(loc, addr, len(data), data)


def mem_write_enable(drive, f):
	loc, addr, length = u8(f, 4), u32(f, 5), u32(f, 9)
	n, m = area(drive, loc, addr)
	if m is not None:
		drive.state["wren"][n] = u8(f, 13) != 0
	return mem_reply(loc, addr, length)


def mem_erase(drive, f):
	loc, addr, length = u8(f, 4), u32(f, 5), u32(f, 9)
	n, m = area(drive, loc, addr)
	if m is not None and drive.state["wren"][n]:
		start = addr - m[2]
		end = min(start + length, m[3])
		drive.state["mem"][n][start:end] = b"\xFF" * (end - start)
	return mem_reply(loc, addr, length)


def mem_erase_wait(drive, f):
	return mem_reply(u8(f, 4), 1, 0)		# Address 1: the erase is done


def mem_write(drive, f):
	loc, addr, length = u8(f, 4), u32(f, 5), min(u32(f, 9), BLOCK)
	n, m = area(drive, loc, addr)
	if m is not None and drive.state["wren"][n]:
		start = addr - m[2]
		end = min(start + length, m[3])
		drive.state["mem"][n][start:end] = f[13:13 + end - start]
	return mem_reply(loc, addr, length)


# --- packet timing --------------------------------------------------------------------------

def timing_clear(drive, index, sub):
	pt = drive.state["pt"]
	pt["dc"], pt["sm"], pt["missed"], pt["overlapped"] = [], [], 0, 0
	set_stats(drive)


def set_stats(drive):
	pt = drive.state["pt"]
	subs = drive.ecat[0x2023][1]
	for first, values in ((10, pt["dc"]), (15, pt["sm"])):
		avg = sum(values) // len(values) if values else 0
		for k, v in enumerate((avg, min(values, default=0), max(values, default=0))):
			subs[first + k][4] = struct.pack("<H", v & 0xFFFF)
	subs[8][4] = struct.pack("<H", pt["missed"] & 0xFFFF)
	subs[9][4] = struct.pack("<H", pt["overlapped"] & 0xFFFF)


def packet_timing(drive, f):
	"""Timing words of the cycles since the last request (at most 15): bits 0-13 event
	difference, 14-26 signed sync difference, 27-28 type (0 DC on time, 1 DC repeated, 2 DC
	overlapped, 3 SM event), 29-31 sync count; the unused words are 0."""
	pt = drive.state["pt"]
	dc = basic.ecat_value(drive, 0x1C32, 1) == 2
	cycle = (basic.ecat_value(drive, 0x1C32, 10 if dc else 2) or 1000000) / 1e9
	now = time.monotonic()
	count = min(15, int((now - pt["last"]) / cycle))
	pt["last"] = now if count == 15 else pt["last"] + count * cycle
	words = []
	for _ in range(count):
		pt["cnt"] = (pt["cnt"] + 1) & 7
		event = random.randint(20, 60)
		if not dc:
			typ, sync = 3, random.randint(150, 350)
			pt["sm"] = (pt["sm"] + [sync + event])[-1000:]
		else:
			r = random.random()
			typ = 1 if r < 0.005 else 2 if r < 0.01 else 0
			sync = random.randint(150, 350)
			pt["dc"] = (pt["dc"] + [sync])[-1000:]
			pt["missed"] += typ == 1
			pt["overlapped"] += typ == 2
		words.append(event | (sync & 0x1FFF) << 14 | typ << 27 | pt["cnt"] << 29)
	set_stats(drive)
	return struct.pack("<15I", *(words + [0] * (15 - len(words))))
