/*
 * Stand-in for the RTS line of a USB virtual COM port (not a driver): preloaded with
 * LD_PRELOAD, it lets a pseudo-terminal, which has no modem lines, take the modem-line
 * ioctls that SerialPort.RtsEnable makes.  TIOCMGET / TIOCMSET / TIOCMBIS / TIOCMBIC that
 * fail with ENOTTY succeed instead (TIOCMGET reads 0); every other call passes on unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int ret;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (!next)
        next = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    ret = next(fd, request, arg);
    if (ret < 0 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        errno = 0;
        ret = 0;
    }
    return ret;
}
