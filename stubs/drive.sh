#!/bin/sh
# Starts and stops the simulated drive (stubs/simdrive) with the port plumbing that a plugged-in
# USB drive would have: a /dev/ttyACM* link to the drive's pseudo-terminal and the registry value
# HKLM\SYSTEM\CurrentControlSet\Enum\USB\VID_0483&PID_5740\<instance>\Device Parameters\PortName
# in Mono's file registry. The program that opens the port needs
# LD_PRELOAD=<repo>/stubs/native/bin/libptymodem.so (stand-in for the CDC-ACM driver's modem
# lines; built by the build or by `make -C stubs/native`).
#
#   stubs/drive.sh start [PORT|free] [simdrive options, e.g. --v1]
#       (PORT defaults to /dev/ttyACM9; "free" takes the first unused /dev/ttyACM10...; prints the port)
#   stubs/drive.sh stop [PORT]                                  (no PORT: every drive started here)
# Needs write access to /dev and /etc/mono/registry (root).
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
RUN=${SIMDRIVE_RUN:-/tmp/simdrive}
REG=${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine
USBKEY="$REG/system/currentcontrolset/enum/usb/vid_0483&pid_5740"

start() {
	local port name key i
	port=/dev/ttyACM9
	case "$1" in
	/*) port=$1; shift;;
	free) shift; i=10; while [ -e /dev/ttyACM$i ] || [ -L /dev/ttyACM$i ]; do i=$((i + 1)); done; port=/dev/ttyACM$i;;
	esac
	name=$(basename "$port")
	mkdir -p "$RUN"
	stop_one "$name"
	python3 "$HERE/simdrive/simdrive.py" --link "$port" "$@" >"$RUN/$name.log" 2>&1 9<&- &
	echo $! >"$RUN/$name.pid"
	i=0
	while [ ! -L "$port" ] && [ $i -lt 50 ]; do sleep 0.1; i=$((i + 1)); done
	[ -L "$port" ] || { cat "$RUN/$name.log" >&2; stop_one "$name"; exit 1; }
	# Mono keeps each registry key as a lower-case directory with a values.xml
	key="$USBKEY/sim_$(echo "$name" | tr A-Z a-z)"
	mkdir -p "$key/device parameters"
	printf '<values>\n<value name="PortName"\ntype="string">%s</value>\n</values>\n' "$port" \
		>"$key/device parameters/values.xml"
	echo "$port" >"$RUN/$name.port"
	echo "simulated drive on $port -> $(head -n 1 "$RUN/$name.log")"
}

stop_one() {
	local name pid port i
	name=$1
	[ -f "$RUN/$name.pid" ] || return 0
	pid=$(cat "$RUN/$name.pid")
	kill "$pid" 2>/dev/null || true
	i=0
	while kill -0 "$pid" 2>/dev/null && [ $i -lt 30 ]; do sleep 0.1; i=$((i + 1)); done
	port=$(cat "$RUN/$name.port" 2>/dev/null || echo "/dev/$name")
	[ -L "$port" ] && rm -f "$port"
	rm -rf "$USBKEY/sim_$(echo "$name" | tr A-Z a-z)"
	rm -f "$RUN/$name.pid" "$RUN/$name.port" "$RUN/$name.log"
	rmdir "$RUN" 2>/dev/null || true
}

# one start/stop at a time (tests of several runs may share the ports)
exec 9<"$0"
flock 9
case "$1" in
start) shift; start "$@";;
stop)
	if [ -n "$2" ]; then stop_one "$(basename "$2")"
	else for p in "$RUN"/*.pid; do [ -f "$p" ] && stop_one "$(basename "$p" .pid)"; done; fi;;
*) echo "usage: $0 start [PORT|free] [--v1] | stop [PORT]" >&2; exit 2;;
esac
