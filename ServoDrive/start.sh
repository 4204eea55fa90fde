#!/bin/sh
# Starts the program with the simulated drive (stubs/drive.sh) and stops the drive again when
# the program exits. Build first: dotnet build ServoDrive/ServoDrive.csproj
#   ServoDrive/start.sh [PORT] [--v1]   (PORT defaults to /dev/ttyACM9)
# The pty shim (stubs/native/bin/libptymodem.so) lets SerialPort.Open() set the modem lines.
ROOT=$(cd "$(dirname "$0")/.." && pwd)
PORT=/dev/ttyACM9
case "$1" in /*) PORT=$1; shift;; esac
"$ROOT/stubs/drive.sh" start "$PORT" "$@" || exit 1
trap '"$ROOT/stubs/drive.sh" stop "$PORT"' EXIT
trap 'exit 130' INT TERM
MONO_IOMAP=all LD_PRELOAD="$ROOT/stubs/native/bin/libptymodem.so" \
	mono "$ROOT/ServoDrive/bin/Debug/net48/ServoDrive.exe"
