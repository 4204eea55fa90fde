"""Simulated drive, motor DB area: motor DB parameters (DrvCmd 1, 2, 4-6 over V1 0x50 / V2
0x40), encoder resolution (8), calibration (15), save motor info (42), the motor DB ROM of V2
(0x37), and the axis that moves when told through OBJ_COMMAND (see simdrive.py for the hook).

Parameters are one table address -> value that reads back what was written; the save commands
copy it to the drive's saved store. The axis moves OBJ_CUR_POS toward its goal at OBJ_MOVE_SPD
while the servo is on and keeps the servo-on, in-position and moving bits of OBJ_STATUS. Servo on
(refused while the alarm bit is set), servo off and alarm reset (which also clears OBJ_ERR_CODE)
are served here for both senders, the calibration wizard and the autotuning screen. A
calibration that travelled between its start (SetCalibration 3) and EndCalibration leaves the
feedback step size (parameter 56, micrometres per pulse x 65535) given by the encoder parameters:
mechanism type 1000, pitch 1001 (micrometres), resolution 55 (cycles per pitch).
"""
import struct
import time

from simdrive import u8, u16, u32, i32

# parameter addresses named by NetworkModule.MotorDBSERVO2
ENCRES, FB_STEPSIZE, MECHTYPE, PITCHSIZE = 55, 56, 1000, 1001
DEFAULTS = {ENCRES: 10000, FB_STEPSIZE: 0, MECHTYPE: 1, PITCHSIZE: 10000}

# motion objects (shared IDs) and OBJ_COMMAND codes (StorageObjectsList.OBJ_COMMAND_CMD_*, and
# NetworkModule.MOTORDBCMD / CommandValue for the two calibration codes)
OBJ_COMMAND, OBJ_STATUS, OBJ_ERR_CODE, OBJ_CUR_POS, OBJ_TARGET_POS, OBJ_MOVE_SPD, OBJ_POS_ACCR, OBJ_POS_DECR = 1, 2, 4, 16, 17, 19, 20, 21
SLOWSTOP, TORQUE_DISABLE, TORQUE_ENABLE, ALARM_RESET = 0x22, 0x24, 0x25, 0x26
ENCODER_TRACKING_OFF, END_CALIBRATION = 0x28, 0x29
POS_ABS, POS_INC = 0x101, 0x102
# OBJ_STATUS bits: alarm, torque enabled, in position, moving
ST_ALARM, ST_TORQUE_EN, ST_INP, ST_MOTIONING = 1 << 0, 1 << 8, 1 << 12, 1 << 13

# calibration modes of DrvCmd 15 (CALIB_VALUE_*)
CALIB_EXIT, CALIB_ENTER, CALIB_START = 0, 1, 3
# MOTORDBROM_ACCESS
ROM_SUCCESS, ROM_BUSY, ROM_NOT_EXIST, ROM_ERROR = 0, 1, 2, 3

TICK = 0.02


def register(drive):
	drive.state["motordb"] = {
		"params": dict(DEFAULTS), "saved": {}, "motorinfo": {},
		"calib": CALIB_EXIT, "calib_start": 0, "tracking": True,
		"rom": [], "rom_log": None, "rom_ready": 0.0,
		"servo": False, "goal": None, "pos": 0.0, "last": time.monotonic(),
	}
	for code, fn in ((1, write_param), (2, read_param), (4, verify), (5, save), (6, save),
			(8, enc_resolution), (15, calibration), (42, save_motor_info)):
		drive.on_drvcmd(code, fn)
	drive.on(2, 0x37, motordb_rom)
	# OBJ_POS_ACCR / OBJ_POS_DECR are rates (pulse/s^2): the calibration writes speed * 1000 / ms
	for oid in (OBJ_POS_ACCR, OBJ_POS_DECR):
		drive.objects[oid].max = max(drive.objects[oid].max, 0x7FFFFFFF)
	drive.obj_hooks[OBJ_COMMAND] = command
	drive.every(TICK, motion)


def st(drive):
	return drive.state["motordb"]


# --- motor DB parameters ------------------------------------------------------------------------

def write_param(drive, f, offset, value):
	s = st(drive)
	s["params"][offset] = struct.unpack("<i", struct.pack("<I", value))[0]
	if s["rom_log"] is not None:
		s["rom_log"].append((offset, value))
	return (offset, value)


def read_param(drive, f, offset, _):
	return (offset, st(drive)["params"].get(offset, 0))


def verify(drive, f, data1, data2):
	"""The encoder parameters must describe a known mechanism; otherwise no echo (failure)."""
	p = st(drive)["params"]
	if p.get(MECHTYPE, 0) not in (0, 1, 2):
		return None
	return (data1, data2)


def save(drive, f, data1, data2):
	s = st(drive)
	s["saved"] = dict(s["params"])
	return (data1, data2)


def save_motor_info(drive, f, data1, data2):
	s = st(drive)
	s["motorinfo"] = dict(s["params"])
	return (data1, data2)


def enc_resolution(drive, f, data1, resolution):
	"""Takes the figure the host shows (CPR for rotary, nm per cycle for linear and belt) and keeps
	the raw resolution, the inverse of MotorDBSERVO2.LoadEncoderFromDevice."""
	p = st(drive)["params"]
	mech, pitch = p.get(MECHTYPE, 0), p.get(PITCHSIZE, 0)
	if mech == 0:
		p[ENCRES] = resolution
	elif resolution:
		p[ENCRES] = pitch * (1000 if mech == 1 else 50000) // resolution
	return (data1, resolution)


def step_size_um(p):
	"""Micrometres per feedback pulse of the encoder parameters (linear, belt)."""
	mech, pitch, raw = p.get(MECHTYPE, 0), p.get(PITCHSIZE, 0), p.get(ENCRES, 0)
	if mech not in (1, 2) or raw <= 0:
		return None
	return pitch * (1 if mech == 1 else 50) / raw


def calibration(drive, f, data1, mode):
	s = st(drive)
	if mode == CALIB_START and s["calib"] == CALIB_EXIT:
		return None		# start needs the calibration mode entered first
	s["calib"] = mode
	if mode == CALIB_START:
		s["calib_start"] = int(s["pos"])
	elif mode == CALIB_EXIT:
		s["tracking"] = True
	return (data1, mode)


def end_calibration(drive):
	s = st(drive)
	travel = abs(int(s["pos"]) - s["calib_start"])
	um = step_size_um(s["params"])
	if s["calib"] == CALIB_START and travel > 0 and um is not None:
		# one axis here: the feedback counts the motor's own pulses, so the step is the encoder's
		s["params"][FB_STEPSIZE] = int(round(um * 65535))
	s["calib"] = CALIB_EXIT
	s["tracking"] = True


# --- motor DB ROM (V2 0x37) ---------------------------------------------------------------------

def motordb_rom(drive, f):
	"""SubCmd @4: 1 init, 2 ready, 3 write item, 4 done, 5 read item; index @6. Reply: SubCmd,
	Result, Address u16, Value u32. Init starts logging the parameter writes; item n of the ROM is
	the n-th write after init."""
	s = st(drive)
	sub, index = u8(f, 4), u16(f, 6)
	addr, value, res = index, 0, ROM_SUCCESS
	if sub == 1:
		s["rom_log"], s["rom"] = [], []
		s["rom_ready"] = time.monotonic() + 0.05
		res = ROM_BUSY
	elif sub == 2:
		res = ROM_BUSY if time.monotonic() < s["rom_ready"] else ROM_SUCCESS
	elif sub == 3:
		log = s["rom_log"] or []
		if index < len(log):
			s["rom"].append(log[index])
		else:
			res = ROM_ERROR
	elif sub == 4:
		res = ROM_SUCCESS if s["rom_log"] is not None else ROM_ERROR
		s["rom_log"] = None
	elif sub == 5:
		if index < len(s["rom"]):
			addr, value = s["rom"][index]
		else:
			res = ROM_NOT_EXIST
	else:
		res = ROM_ERROR
	return struct.pack("<BBHI", sub, res, addr, value & 0xFFFFFFFF)


# --- axis -----------------------------------------------------------------------------------

def command(drive, obj):
	s = st(drive)
	o = drive.objects
	code = obj.value
	if code == TORQUE_ENABLE and not o[OBJ_STATUS].value & ST_ALARM:
		s["servo"] = True
	elif code == TORQUE_DISABLE:
		s["servo"], s["goal"] = False, None
	elif code == SLOWSTOP:
		s["goal"] = None
	elif code == ALARM_RESET:
		o[OBJ_STATUS].value &= ~ST_ALARM
		o[OBJ_ERR_CODE].value = 0
	elif code == ENCODER_TRACKING_OFF:
		s["tracking"] = False
	elif code == END_CALIBRATION:
		end_calibration(drive)
	elif code in (POS_ABS, POS_INC) and s["servo"]:
		target = o[OBJ_TARGET_POS].value
		goal = target if code == POS_ABS else int(s["pos"]) + target
		s["goal"] = max(-0x80000000, min(0x7FFFFFFF, goal))
	status(drive)


def motion(drive):
	s = st(drive)
	now = time.monotonic()
	dt, s["last"] = now - s["last"], now
	if s["goal"] is not None:
		step = max(1, drive.objects[OBJ_MOVE_SPD].value) * dt
		diff = s["goal"] - s["pos"]
		if abs(diff) <= step:
			s["pos"], s["goal"] = float(s["goal"]), None
		else:
			s["pos"] += step if diff > 0 else -step
	drive.objects[OBJ_CUR_POS].value = int(s["pos"])
	status(drive)


def status(drive):
	s = st(drive)
	o = drive.objects[OBJ_STATUS]
	bits = (ST_TORQUE_EN if s["servo"] else 0) | (ST_MOTIONING if s["goal"] is not None else 0)
	if s["servo"] and s["goal"] is None:
		bits |= ST_INP
	o.value = (o.value & ~(ST_TORQUE_EN | ST_INP | ST_MOTIONING)) | bits
