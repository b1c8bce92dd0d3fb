#!/usr/bin/env python3
# Stand-in for the serial device (no real device is rebuilt): a pseudo-terminal linked at PATH
# that answers every byte with the same byte in upper case. Usage: python3 stubs/serial_device.py PATH
import os, pty, signal, sys, tty

signal.signal(signal.SIGTERM, lambda *args: sys.exit())
master, slave = pty.openpty()
tty.setraw(slave)
os.symlink(os.ttyname(slave), sys.argv[1])
try:
	while True:
		os.write(master, os.read(master, 1024).upper())
finally:
	os.remove(sys.argv[1])
