/*
 * Stand-in for the modem-control lines of a serial port, for the serial stand-in (a pseudo-terminal
 * pair made by socat, see README). Mono's SerialPort.Open sets DTR and RTS with ioctl
 * TIOCMGET/TIOCMSET, which a pseudo-terminal refuses (ENOTTY), so Mono 6.8 cannot open one
 * (mono/mono#21203, fixed after 6.8). Preloaded into mono (LD_PRELOAD=.../libptyserial.so), this
 * answers those calls on a pseudo-terminal as a port with no lines wired does: no signals set, and
 * setting them does nothing. Every other ioctl, and these on a real port, go to the C library.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, request, arg);
    if (r == -1 && errno == ENOTTY) {
        if (request == TIOCMGET) { *(int *)arg = 0; return 0; }
        if (request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC) return 0;
    }
    return r;
}
