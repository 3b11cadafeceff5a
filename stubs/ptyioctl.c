/*
 * Stand-in helper, not part of the program: an LD_PRELOAD library that lets Mono's SerialPort
 * open the ptys behind which the scale stand-ins sit. Opening a port sets and reads the modem
 * lines (RTS, DTR) with ioctls that a pty refuses; those four are answered here as done. A pty
 * has no parity either: glibc's tcsetattr reports the dropped parity bit as EINVAL, so such a
 * request is set again without parity.
 * Build: gcc -shared -fPIC -o ptyioctl.so ptyioctl.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int ret;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    ret = real_ioctl(fd, request, arg);
    if (ret != 0 && (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMSET || request == TIOCMGET))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return ret;
}

int tcsetattr(int fd, int actions, const struct termios *tio)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    struct termios plain;
    int ret;

    if (!real_tcsetattr)
        real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    ret = real_tcsetattr(fd, actions, tio);
    if (ret != 0 && errno == EINVAL && (tio->c_cflag & PARENB))
    {
        plain = *tio;
        plain.c_cflag &= ~(PARENB | PARODD | CMSPAR);
        ret = real_tcsetattr(fd, actions, &plain);
    }
    return ret;
}
