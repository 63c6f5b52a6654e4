/* Stand-in for a null-modem cable's control lines, loaded with LD_PRELOAD: a pty has no
 * RTS/DTR lines and refuses the ioctls that Mono's SerialPort.Open sets them with. Where the
 * real call fails with ENOTTY, TIOCMBIS, TIOCMBIC and TIOCMSET succeed and TIOCMGET reports
 * CTS, DSR and CD as set. Build: gcc -shared -fPIC -o ptylines.so ptylines.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY
        && (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMSET || request == TIOCMGET)) {
        if (request == TIOCMGET)
            *(int *)arg = TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        return 0;
    }
    return result;
}
