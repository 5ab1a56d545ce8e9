/* Stand-in for the modem control lines (DTR, RTS, ...) that a real serial port
 * has and a pseudo-terminal lacks. Preloaded into mono (LD_PRELOAD), it passes
 * every ioctl on to the real one; where a pty refuses TIOCMGET, TIOCMSET,
 * TIOCMBIS or TIOCMBIC with ENOTTY, it keeps those line bits itself, so that
 * SerialPort.Open, Write and Read work on the stand-in module's port.
 * Build: gcc -shared -fPIC -o stubs/modemlines.so stubs/modemlines.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list args;
	va_start(args, request);
	int *arg = va_arg(args, int *);
	va_end(args);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	int result = real(fd, request, arg);
	if (result == -1 && errno == ENOTTY)
	{
		switch (request)
		{
		case TIOCMGET: *arg = lines; return 0;
		case TIOCMSET: lines = *arg; return 0;
		case TIOCMBIS: lines |= *arg; return 0;
		case TIOCMBIC: lines &= ~*arg; return 0;
		}
	}
	return result;
}
