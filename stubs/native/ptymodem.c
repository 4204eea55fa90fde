/*
 * Stand-in for the USB CDC-ACM driver's modem lines (LD_PRELOAD library).
 * The simulated drive (stubs/simdrive) serves a pseudo-terminal, which refuses the modem-line
 * ioctls TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC that Mono's SerialPort.Open() uses to set DTR/RTS.
 * This library lets those four succeed on a pty, keeping the line bits per file descriptor as
 * the device driver would; every other ioctl, and these on other devices, go to libc.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define MAX_FD 4096

static int lines[MAX_FD];

static int is_pty(int fd)
{
	struct stat st;
	/* Unix98 pty slaves have majors 136-143 */
	return fd >= 0 && fd < MAX_FD && fstat(fd, &st) == 0 && S_ISCHR(st.st_mode)
		&& major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int *bits;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

	if ((request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC)
		|| !is_pty(fd))
		return real_ioctl(fd, request, arg);

	bits = (int *)arg;
	switch (request) {
	case TIOCMGET: *bits = lines[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CD; break;
	case TIOCMSET: lines[fd] = *bits; break;
	case TIOCMBIS: lines[fd] |= *bits; break;
	case TIOCMBIC: lines[fd] &= ~*bits; break;
	}
	return 0;
}
