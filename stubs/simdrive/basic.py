"""Simulated drive, basic area: link, device info, features, log, motion objects, the EtherCAT
object dictionary and ESC registers, for protocol V1 and V2 (see simdrive.py for the hook)."""
import struct
import time

from simdrive import u8, u16, u32, i32, cstr

# Identity; the model description USB_VCP/ModelDesc/model_SIMDRIVE.xml matches these.
DEVICE_NAME = "SIMDRIVE-SERVO"
VENDOR_ID = 0x0FA00000		# picks the SERVO ESI resource for the diagnosis texts
PRODUCT_CODE = 0x00000101
REVISION = 0x00010000
SERIAL = 0x00000001
HW_VERSION = 0xFFFF0001	# V2 device info: "01.00"
FW_VERSION = 0xFF000201	# V2 device info: [1, 2, 0]
HW_TEXT = "01.00"
FW_TEXT = "01.02.00"

# V2 DEVICE_INFO types (PACKET_V2_COMM.INFO_TYPE)
DEVICE_INFO = {1: 0, 2: 6, 3: PRODUCT_CODE, 4: 0, 5: 0, 6: 0, 16: HW_VERSION, 17: FW_VERSION,
	18: 0xFFFFFFFF, 19: SERIAL, 32: 8, 33: 4, 48: 0}

# feature codes answered as available (V1: 20 write2, 151 ESC register, 153 timing;
# V2: 55 motor DB ROM, 182 ESC register, 186 timing)
FEATURES = {1: {20, 151, 153}, 2: {55, 182, 186}}

# Motion objects: id -> [attribute, min, max, default]. Attributes as ObjectInfo reads them:
# 0x01 updated by the drive, 0x02 read/write, 0x20 fixed range, 0x80 saved.
RO, RW, RWS = 0x0001, 0x0002, 0x00A2
MOTION_OBJECTS = {
	1: [RW, 0, 0xFFFF, 0],				# OBJ_COMMAND
	2: [RO, 0, 0x7FFFFFFF, 0],			# OBJ_STATUS
	3: [RW, 0, 10, 1],					# OBJ_MODE_OP
	4: [RO, 0, 0xFFFF, 0],				# OBJ_ERR_CODE
	5: [RO, 0, 0xFFFF, 0],				# OBJ_WARN_CODE
	6: [RO, 0, 0xFFFF, 0],				# OBJ_PP_STATUS
	7: [RO, 0, 0xFFFF, 0],				# OBJ_HP_STATUS
	8: [RO, 0, 0x7FFFFFFF, 0],			# OBJ_GINPUT
	9: [RW, 0, 0x7FFFFFFF, 0],			# OBJ_GOUTPUT
	10: [RO, 0, 0x7FFFFFFF, 0],			# OBJ_DRV_EVENT
	16: [RO, -0x80000000, 0x7FFFFFFF, 0],	# OBJ_CUR_POS
	17: [RW, -0x80000000, 0x7FFFFFFF, 0],	# OBJ_TARGET_POS
	18: [RWS, 1, 500000, 100],			# OBJ_START_SPD
	19: [RWS, 1, 2500000, 10000],		# OBJ_MOVE_SPD
	20: [RWS, 1, 9999, 100],				# OBJ_POS_ACCR
	21: [RWS, 1, 9999, 100],				# OBJ_POS_DECR
	22: [RWS, 0, 1, 0],					# OBJ_USE_ENCCNT
	0xF0: [RW, 0, 0xFFFF, 0],			# V1 E_STANDARD_OBJECT.CLEAR_ERROR_HISTORY
}

# EtherCAT object dictionary. CoE data types and access bits as NetworkModule's EtherCATObjectBase reads them.
BOOL, I8, I16, I32, U8, U16, U32, STR = 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x09
R, RWA = 0x0007, 0x003F
BACKUP = 0x0100
RXMAP, TXMAP = 0x0040, 0x0080
FMT = {BOOL: "<B", I8: "<b", I16: "<h", I32: "<i", U8: "<B", U16: "<H", U32: "<I"}
BITS = {BOOL: 1, I8: 8, I16: 16, I32: 32, U8: 8, U16: 16, U32: 32}


def _text(s, n=None):
	b = s.encode("utf-8")
	return b if n is None else b[:n].ljust(n, b"\0")


def dictionary():
	"""index -> (name, {sub: [name, type, bits, access, value bytes]}); an object with only
	sub 0 is a plain variable, others are records whose sub 0 holds the highest subindex."""
	d = {}

	def var(index, name, typ, value, access=R, bits=None):
		if typ == STR:
			raw = _text(value)
			d[index] = (name, {0: [name, STR, bits or 8 * len(raw), access, raw]})
		else:
			d[index] = (name, {0: [name, typ, BITS[typ], access, struct.pack(FMT[typ], value)]})

	def rec(index, name, subs, access0=R):
		entries = {0: ["Highest sub-index supported", U8, 8, access0, bytes([len(subs)])]}
		for n, (sname, typ, value, *acc) in enumerate(subs, 1):
			entries[n] = [sname, typ, BITS[typ], acc[0] if acc else R, struct.pack(FMT[typ], value)]
		d[index] = (name, entries)

	var(0x1000, "Device type", U32, 0x00020192)
	var(0x1001, "Error register", U8, 0)
	var(0x1008, "Device name", STR, DEVICE_NAME)
	var(0x1009, "Hardware version", STR, HW_TEXT)
	var(0x100A, "Software version", STR, FW_TEXT)
	rec(0x1010, "Store parameters", [("Save all parameters", U32, 1, RWA)])
	rec(0x1011, "Restore default parameters", [("Restore all default parameters", U32, 1, RWA)])
	rec(0x1018, "Identity", [("Vendor ID", U32, VENDOR_ID), ("Product code", U32, PRODUCT_CODE),
		("Revision", U32, REVISION), ("Serial number", U32, SERIAL)])
	rec(0x1600, "RxPDO mapping", [("Control word", U32, 0x60400010, RWA),
		("Target position", U32, 0x607A0020, RWA), ("Modes of operation", U32, 0x60600008, RWA),
		("Digital outputs", U32, 0x60FE0120, RWA)], RWA)
	rec(0x1A00, "TxPDO mapping", [("Status word", U32, 0x60410010, RWA),
		("Position actual value", U32, 0x60640020, RWA), ("Modes of operation display", U32, 0x60610008, RWA),
		("Error code", U32, 0x603F0010, RWA), ("Digital inputs", U32, 0x60FD0020, RWA)], RWA)
	rec(0x1C00, "Sync manager type", [("SM0", U8, 1), ("SM1", U8, 2), ("SM2", U8, 3), ("SM3", U8, 4)])
	rec(0x1C12, "RxPDO assign", [("PDO 1", U16, 0x1600, RWA)], RWA)
	rec(0x1C13, "TxPDO assign", [("PDO 1", U16, 0x1A00, RWA)], RWA)
	subs = [("Synchronization type", U16, 2, RWA), ("Cycle time", U32, 1000000, RWA),
		("Shift time", U32, 0), ("Synchronization types supported", U16, 0x0007),
		("Minimum cycle time", U32, 125000), ("Calc and copy time", U32, 50000),
		("Minimum delay time", U32, 0), ("Get cycle time", U16, 0, RWA),
		("Delay time", U32, 0), ("Sync0 cycle time", U32, 1000000, RWA),
		("SM event missed", U16, 0), ("Cycle time too small", U16, 0)]
	rec(0x1C32, "SM output parameter", subs)
	rec(0x1C33, "SM input parameter", subs)
	var(0x603F, "Error code", U16, 0, R | TXMAP)
	var(0x6040, "Control word", U16, 0, RWA | RXMAP)
	var(0x6041, "Status word", U16, 0x0250, R | TXMAP)
	var(0x605A, "Quick stop option code", I16, 2, RWA | BACKUP)
	var(0x6060, "Modes of operation", I8, 8, RWA | RXMAP)
	var(0x6061, "Modes of operation display", I8, 8, R | TXMAP)
	var(0x6064, "Position actual value", I32, 0, R | TXMAP)
	var(0x606C, "Velocity actual value", I32, 0, R | TXMAP)
	var(0x607A, "Target position", I32, 0, RWA | RXMAP)
	var(0x6081, "Profile velocity", U32, 10000, RWA | RXMAP | BACKUP)
	var(0x6083, "Profile acceleration", U32, 100000, RWA | BACKUP)
	var(0x6084, "Profile deceleration", U32, 100000, RWA | BACKUP)
	var(0x6098, "Homing method", I8, 35, RWA | BACKUP)
	var(0x60FD, "Digital inputs", U32, 0x00010000, R | TXMAP)
	rec(0x60FE, "Digital outputs", [("Physical outputs", U32, 0, RWA | RXMAP), ("Bit mask", U32, 0, RWA)])
	var(0x6502, "Supported drive modes", U32, 0x000003A5)
	return d


def esc_registers():
	"""4 KiB of ESC register space: type, revision, station address, DL status, AL status,
	error counters."""
	r = bytearray(0x1000)
	struct.pack_into("<BBH", r, 0x0000, 0x04, 0x01, 0x0001)	# type, revision, build
	struct.pack_into("<BB", r, 0x0004, 8, 8)					# FMMUs, sync managers
	struct.pack_into("<H", r, 0x0010, 1001)					# configured station address
	struct.pack_into("<H", r, 0x0012, 0)						# configured station alias
	struct.pack_into("<H", r, 0x0110, 0x0615)				# DL status: PDI on, port 0 link+comm, port 1 loop closed
	struct.pack_into("<H", r, 0x0130, 0x0001)				# AL status: INIT
	struct.pack_into("<8B", r, 0x0300, 2, 1, 0, 0, 0, 0, 0, 0)	# port 0: 2 invalid frames, 1 RX error
	struct.pack_into("<4B", r, 0x0308, 0, 0, 0, 0)			# forwarded RX errors
	struct.pack_into("<B", r, 0x030C, 0)						# ECAT processing unit errors
	struct.pack_into("<B", r, 0x030D, 0)						# PDI errors
	struct.pack_into("<4B", r, 0x0310, 0, 0, 0, 0)			# lost link counters
	return r


class MotionObject:
	def __init__(self, oid, attr, lo, hi, default):
		self.id, self.attr, self.min, self.max, self.default = oid, attr, lo, hi, default
		self.value = default


def register(drive):
	drive.objects = {oid: MotionObject(oid, *v) for oid, v in MOTION_OBJECTS.items()}
	drive.ecat = dictionary()
	drive.esc = esc_registers()
	drive.device_info = dict(DEVICE_INFO)
	drive.features = {v: set(f) for v, f in FEATURES.items()}
	drive.obj_hooks = {}	# motion object id -> fn(drive, obj) after a write
	drive.ecat_hooks = {}	# (index, sub) -> fn(drive, index, sub) after a write

	for v, cmds in ((1, V1), (2, V2)):
		for cmd, handler in cmds.items():
			drive.on(v, cmd, handler)
	drive.every(5.0, periodic_log)


# --- link ---------------------------------------------------------------------------------

def nok(drive, f):
	return struct.pack("<I", (u32(f, 4) + 1) & 0xFFFFFFFF)


def hello(drive, f):
	drive.state["hello"] = drive.state.get("hello", 0) + 1
	drive.log("Hello from the simulated drive")
	return None


def current_time(drive, f):
	t = time.monotonic() - drive.start
	return struct.pack("<II", int(t * 1000) & 0xFFFFFFFF, int(t))


def periodic_log(drive):
	if drive.state.get("hello"):
		drive.log("Drive running %d s" % int(time.monotonic() - drive.start))


def network_type(drive, f):
	return cstr("ECAT", 56)


def feature(drive, f):
	code = u32(f, 4)
	return struct.pack("<II", code, 1 if code in drive.features[drive.version] else 0)


def device_info(drive, f):
	t = u32(f, 4)
	return struct.pack("<II", t, drive.device_info.get(t, 0))


# --- motion objects -------------------------------------------------------------------------

def obj_info(drive, f):
	o = drive.objects.get(u16(f, 4))
	if o is None:
		return struct.pack("<H", u16(f, 4) ^ 0xFFFF)	# no such object: the ID does not echo
	return struct.pack("<HHHiiii", o.id, o.id, o.attr, o.min, o.max, o.value, o.default)


def obj_read(drive, f):
	o = drive.objects.get(u16(f, 4))
	if o is None:
		return struct.pack("<H", u16(f, 4) ^ 0xFFFF)
	return struct.pack("<Hi", o.id, o.value)


def write_object(drive, oid, value):
	"""Result codes of OBJWRITE_RESULT: 0 ok, 1 no object, 2 not editable, 3 out of range."""
	o = drive.objects.get(oid)
	if o is None:
		return 1
	if o.attr & 0x0003 != 0x0002:
		return 2
	if not o.min <= value <= o.max:
		return 3
	o.value = value
	hook = drive.obj_hooks.get(oid)
	if hook:
		hook(drive, o)
	return 0


def obj_write(drive, f):
	res = write_object(drive, u16(f, 4), i32(f, 6))
	return struct.pack("<HiB", u16(f, 4), i32(f, 6), res)


def obj_write_noreply(drive, f):
	write_object(drive, u16(f, 4), i32(f, 6))
	return None


def watch(drive, f):
	"""15 x {objPack u16, Index u16} -> 15 x i32; the drive's index is the object ID."""
	values = []
	for n in range(15):
		o = drive.objects.get(u16(f, 4 + 4 * n + 2))
		values.append(o.value if o else 0)
	return struct.pack("<15i", *values)


# --- EtherCAT object dictionary --------------------------------------------------------------

def ecat_entry(drive, index, sub):
	obj = drive.ecat.get(index)
	return obj[1].get(sub) if obj else None


def ecat_next_info(drive, f):
	"""Next object after the requested index (0 starts, an index of 0 in the reply ends)."""
	prev = u16(f, 4)
	nxt = [i for i in sorted(drive.ecat) if i > prev]
	if not nxt:
		return struct.pack("<HB", 0, 0)
	index = nxt[0]
	name, subs = drive.ecat[index]
	maxsub = max(subs)
	sname, typ, bits, access, _ = subs[0]
	return struct.pack("<HBHHH", index, maxsub, typ, bits, access) + cstr(name, 47)


def ecat_desc(drive, f):
	index, sub = u16(f, 4), u8(f, 6)
	e = ecat_entry(drive, index, sub)
	if e is None:
		return struct.pack("<HBHHH", index, sub, 0, 0, 0)
	return struct.pack("<HBHHH", index, sub, e[1], e[2], e[3]) + cstr(e[0], 47)


def ecat_read(drive, f):
	index, sub = u16(f, 4), u8(f, 6)
	e = ecat_entry(drive, index, sub)
	if e is None:
		return struct.pack("<HBBH", index, sub, 1, 0)
	return struct.pack("<HBBH", index, sub, 0, len(e[4])) + e[4][:54]


def ecat_write(drive, f):
	index, sub, length = u16(f, 4), u8(f, 6), u16(f, 8)
	e = ecat_entry(drive, index, sub)
	if e is None:
		res = 1
	elif not e[3] & 0x0038:
		res = 2
	else:
		data = bytes(f[10:10 + min(length, 54)])
		e[4] = data if e[1] == STR else data[:len(e[4])].ljust(len(e[4]), b"\0")
		res = 0
		hook = drive.ecat_hooks.get((index, sub))
		if hook:
			hook(drive, index, sub)
	return struct.pack("<HBBH", index, sub, res, 0)


def ecat_value(drive, index, sub=0):
	e = ecat_entry(drive, index, sub)
	return struct.unpack(FMT[e[1]], e[4])[0] if e else 0


def ecat_watch(drive, f):
	"""10 x {index u16, sub u8} -> AL status, CW, SW, modes, error, inputs, outputs, 10 x i32."""
	values = []
	for n in range(10):
		index, sub = u16(f, 4 + 3 * n), u8(f, 6 + 3 * n)
		e = ecat_entry(drive, index, sub) if index else None
		values.append(struct.unpack("<i", e[4][:4].ljust(4, b"\0"))[0] if e and e[1] != STR else 0)
	return struct.pack("<BHHbbHII10i", drive.esc[0x130] & 0xFF,
		ecat_value(drive, 0x6040), ecat_value(drive, 0x6041),
		ecat_value(drive, 0x6060), ecat_value(drive, 0x6061), ecat_value(drive, 0x603F),
		ecat_value(drive, 0x60FD), ecat_value(drive, 0x60FE, 1), *values)


def esc_read(drive, f):
	offset, length = u16(f, 4), min(u8(f, 6), 56)
	return struct.pack("<HB", offset, length) + bytes(drive.esc[offset:offset + length])


def drive_command(drive, f):
	return drive.drive_command(f)


V1 = {
	0x01: nok, 0x02: hello, 0x03: current_time, 0x05: network_type, 0x06: feature,
	0x11: obj_read, 0x12: obj_write_noreply, 0x14: obj_write, 0x21: obj_info,
	0x30: watch, 0x50: drive_command,
	0x91: ecat_next_info, 0x92: ecat_desc, 0x94: ecat_read, 0x95: ecat_write, 0x96: ecat_watch,
	0x97: esc_read,
}
V2 = {
	0x00: nok, 0x01: device_info, 0x02: feature, 0x12: current_time, 0x13: hello,
	0x40: drive_command, 0x41: drive_command,
	0x50: obj_info, 0x51: obj_read, 0x52: obj_write, 0x5F: watch,
	0xB1: ecat_next_info, 0xB2: ecat_desc, 0xB3: ecat_read, 0xB4: ecat_write, 0xB5: ecat_watch,
	0xB6: esc_read,
}
