"""Simulated drive, autotuning area (stand-in for the drive's autotuning firmware): the drive
commands 48-53 (0x30-0x35) that the autotuning screen (AutotuningModule) sends through
Command_Autotuning over V2's 0x41, answered from the drive's own tuning state, and the two
read-only parameters it reads by name, PULSEPERREVOLUTION (object 48) and DriveSpeedMax (object
49). The servo on/off and alarm reset commands it sends on OBJ_COMMAND are served by motordb.py's
axis, which keeps the servo-on bit of OBJ_STATUS that a run needs.

Bit layouts are those of AutotuningModule's AtCommand classes:
  0x30 control  Data2 low half AE, JS, AS, TS (bits 0-3), AH (4-5), AR (6); the high half masks
                which of them the request sets. Reply Data1 = ready | status << 1, Data2 = the
                flags as they now stand with the request's masks echoed.
  0x31 motion   Data1 = incremental position (0.1 rev, signed byte) | sampling period << 8 |
                test table << 14 | write << 15; Data2 = acc/dec time [ms] | speed [rpm] << 16.
  0x32 config   write bit 15, gain bit 14. Without the gain bit Data1 = inertia ratio | VelWn << 8
                and Data2 = VelKp; with it Data1 = PosKp and Data2 = VelKi. A write leaves a field
                sent as 0 unchanged (the screen writes the parameter and the gain halves apart).
  0x33 buffer   one sample per request while a run is busy: Data1 = ready | status << 1 |
                error << 4 | empty << 8; Data2 = speed feedback | reference << 16 [rpm];
                Data3 = position feedback | reference << 16 [pulses moved in the sample].
  0x34 rollback Data1 bits 0-1: 0 restores the values from before the last run, 3 the defaults.
  0x35 save     keeps the current values as the saved ones.
A run moves the motion forth and back, one sample per sampling period, with the actual speed
lagging the reference by a time constant set by VelWn and the inertia mismatch. At its end the
inertia estimation (JS) sets the inertia ratio to the simulated load's, the gain tuning (AS)
derives VelWn and the gains from it.
"""
import math

from basic import MotionObject, RO

OBJ_STATUS = 2
OBJ_PULSEPERREVOLUTION, OBJ_DRIVESPEEDMAX = 48, 49
STATUS_ALARM, STATUS_TORQUE_EN = 1 << 0, 1 << 8

IDLE, BUSY, HOLD, ERROR = 0, 1, 2, 3
ERR_ILLEGAL_MOTION, ERR_SERVO_OFF = 2, 12
AE, JS, AS, TS, AR = 1 << 0, 1 << 1, 1 << 2, 1 << 3, 1 << 6

PPR = 10000				# pulses per revolution
SPEED_MAX = 5000		# rpm
LOAD_INERTIA = 25		# the simulated load's inertia ratio, what the estimation finds
EXECUTION_PERIOD = 0.4	# ms; sampling period n lasts 0.4 + 0.4 * 2^n ms
DEFAULT_CONFIG = {"inertia": 10, "velwn": 20, "poskp": 160, "velkp": 400, "velki": 1000}


class Tuning:
	def __init__(self):
		self.flags = 0			# AE, JS, AS, TS, AR
		self.hold = 0			# AH
		self.status = IDLE
		self.error = 0
		# [sampling period, incremental position, speed, acc/dec] of the tuning and test tables
		self.motion = {False: [2, 10, 1000, 1000], True: [2, 10, 1000, 1000]}
		self.config = dict(DEFAULT_CONFIG)
		self.before = dict(DEFAULT_CONFIG)
		self.saved = dict(DEFAULT_CONFIG)
		self.samples = None		# iterator of (speed ref, speed act, pos ref, pos act) of a run


def register(drive):
	drive.state["autotuning"] = Tuning()
	drive.objects[OBJ_PULSEPERREVOLUTION] = MotionObject(OBJ_PULSEPERREVOLUTION, RO, 1, 0x7FFFFFFF, PPR)
	drive.objects[OBJ_DRIVESPEEDMAX] = MotionObject(OBJ_DRIVESPEEDMAX, RO, 1, 0xFFFF, SPEED_MAX)
	for code, handler in ((0x30, at_control), (0x31, at_motion), (0x32, at_config),
			(0x33, at_buffer), (0x34, at_rollback), (0x35, at_save)):
		drive.on_drvcmd(code, handler)


def at(drive):
	return drive.state["autotuning"]


# --- servo, alarm ----------------------------------------------------------------------------

def servo_on(drive):
	return bool(drive.objects[OBJ_STATUS].value & STATUS_TORQUE_EN)


def ready(drive):
	"""Autotuning enabled, servo on and no alarm."""
	t = at(drive)
	return bool(t.flags & AE) and servo_on(drive) and not drive.objects[OBJ_STATUS].value & STATUS_ALARM


def status_word(drive):
	t = at(drive)
	return (1 if ready(drive) else 0) | (t.status << 1) | (t.error << 4)


# --- commands --------------------------------------------------------------------------------

def at_control(drive, frame, data1, data2):
	t = at(drive)
	value, mask = data2 & 0xFFFF, data2 >> 16
	if mask & AE:
		t.flags = (t.flags & ~AE) | (value & AE)
		if not value & AE:
			end_run(t, IDLE)
	run = JS | AS | TS
	if mask & run:
		wanted = value & mask & run
		if wanted and t.status == IDLE and ready(drive):
			start_run(drive, t, wanted)
		elif not wanted:
			end_run(t, IDLE)
	if mask & 0x30 == 0x30:
		t.hold = (value >> 4) & 3
		if t.hold and t.status == BUSY:
			t.status = HOLD
	if mask & AR:
		t.flags = (t.flags & ~AR) | (value & AR)
		if value & AR and t.status == HOLD:
			t.status = BUSY
	return status_word(drive) & 0x07, (t.flags | (t.hold << 4)) | (mask << 16)


def at_motion(drive, frame, data1, data2):
	t = at(drive)
	table = t.motion[bool(data1 & 0x4000)]
	if data1 & 0x8000:
		table[:] = [(data1 >> 8) & 0xF, data1 & 0xFF, min(data2 >> 16, SPEED_MAX), data2 & 0xFFFF]
	return table[1] | (table[0] << 8) | (data1 & 0xC000), table[3] | (table[2] << 16)


def at_config(drive, frame, data1, data2):
	c = at(drive).config
	gain = bool(data1 & 0x4000)
	if data1 & 0x8000:
		if gain:
			c["poskp"] = data1 & 0x3FFF or c["poskp"]
			c["velki"] = data2 or c["velki"]
		else:
			if data1 & 0x3FFF:
				c["inertia"], c["velwn"] = data1 & 0xFF, (data1 >> 8) & 0x3F
			c["velkp"] = data2 or c["velkp"]
	if gain:
		return c["poskp"] | (data1 & 0xC000), c["velki"]
	return c["inertia"] | (c["velwn"] << 8) | (data1 & 0xC000), c["velkp"]


def at_buffer(drive, frame, data1, data2):
	t = at(drive)
	sample = None
	if t.status == BUSY and not servo_on(drive):
		end_run(t, ERROR, ERR_SERVO_OFF)
	elif t.status == BUSY:
		sample = next(t.samples, None)
		if sample is None:
			finish_run(t)
	word = status_word(drive) | (data1 & 0xE000) | (0x0100 if sample is None else 0)
	if sample is None:
		return word, 0, 0
	spd_ref, spd_act, pos_ref, pos_act = sample
	return word, (spd_act & 0xFFFF) | ((spd_ref & 0xFFFF) << 16), (pos_act & 0xFFFF) | ((pos_ref & 0xFFFF) << 16)


def at_rollback(drive, frame, data1, data2):
	t = at(drive)
	option = data1 & 3
	if option == 0:
		t.config = dict(t.before)
	elif option == 3:
		t.config = dict(DEFAULT_CONFIG)
	return option, 0


def at_save(drive, frame, data1, data2):
	t = at(drive)
	t.saved = dict(t.config)
	return 0, 0


# --- runs ------------------------------------------------------------------------------------

def start_run(drive, t, wanted):
	t.flags = (t.flags & ~(JS | AS | TS)) | wanted
	t.hold = 0
	t.error = 0
	period, incpos, speed, acc = t.motion[not (wanted & (JS | AS))]
	incpos = incpos - 256 if incpos > 127 else incpos
	if incpos == 0 or speed == 0:
		t.status, t.error = ERROR, ERR_ILLEGAL_MOTION
		return
	t.before = dict(t.config)
	t.status = BUSY
	t.samples = run_samples(t.config, EXECUTION_PERIOD * (1 + 2 ** period), incpos / 10.0, speed, max(acc, 1))


def end_run(t, status, error=0):
	t.flags &= ~(JS | AS | TS)
	t.hold = 0
	t.status, t.error = status, error
	t.samples = None


def finish_run(t):
	c = t.config
	if t.flags & JS:
		c["inertia"] = LOAD_INERTIA
	if t.flags & AS:
		c["velwn"] = max(5, min(63, 40 - c["inertia"] // 2))
		c["velkp"] = c["velwn"] * (10 + c["inertia"])
		c["velki"] = c["velwn"] * 50
		c["poskp"] = c["velwn"] * 8
	end_run(t, IDLE)


def run_samples(config, period_ms, revs, rpm, acc_ms):
	"""Forth and back over revs at rpm, accelerating in acc_ms, each way followed by settling;
	yields per sample speed reference and actual [rpm] and the pulses moved by reference and
	actual. The actual speed follows the reference plus a position correction with a lag."""
	dt = period_ms / 1000.0
	accel = rpm / (acc_ms / 1000.0)			# rpm per second
	tau = (1.0 + abs(LOAD_INERTIA - config["inertia"]) / 10.0) / (2.0 * max(config["velwn"], 1))
	act = 0.0
	ref_pos = act_pos = 0.0
	sent_ref = sent_act = 0
	for direction in (1, -1):
		distance = abs(revs) * 60.0				# rpm * s
		v = moved = 0.0
		settle = 0
		while (moved < distance or v > 0) or (settle < 2000 and (abs(ref_pos - act_pos) >= 1 or abs(act) >= 1)):
			remaining = distance - moved
			if v * v / (2 * accel) >= remaining:
				v = max(0.0, v - accel * dt)
			else:
				v = min(float(rpm), v + accel * dt)
			if v == 0 and moved >= distance:
				settle += 1
			moved += v * dt
			ref = v * direction * math.copysign(1, revs)
			ref_pos += ref / 60.0 * PPR * dt
			command = ref + (ref_pos - act_pos) / PPR * 60.0 * 30.0
			act += (command - act) * min(1.0, dt / tau)
			act_pos += act / 60.0 * PPR * dt
			dref, dact = int(round(ref_pos)) - sent_ref, int(round(act_pos)) - sent_act
			sent_ref += dref
			sent_act += dact
			yield int(round(ref)), int(round(act)), dref, dact
