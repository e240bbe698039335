/*
 * Stand-in shim for a real serial port: an LD_PRELOAD library for running WinUI under Mono
 * against the instrument stand-in (Program.cs) on a pseudo-terminal.
 * Mono's SerialPort reads and sets the modem lines (TIOCMGET/TIOCMSET) on every open; a pty
 * has no modem lines and answers ENOTTY, so the open fails. Here those ioctls succeed on any
 * terminal that refuses them, with one remembered set of lines. Nothing else changes.
 * Built by device.sh; used as LD_PRELOAD=.../ptyshim.so mono TorsaNex.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    int error = errno;
    if (result == -1 && (error == ENOTTY || error == EINVAL) && arg != NULL && isatty(fd)) {
        int *value = (int *)arg;
        switch (request) {
        case TIOCMGET: *value = lines; return 0;
        case TIOCMSET: lines = *value; return 0;
        case TIOCMBIS: lines |= *value; return 0;
        case TIOCMBIC: lines &= ~*value; return 0;
        }
    }
    errno = error;
    return result;
}
