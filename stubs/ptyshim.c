/* Stand-in for a serial port's modem-control lines, loaded with LD_PRELOAD under Mono.
   SerialPort.Open sets DTR and RTS with TIOCMGET and TIOCMSET, which a pseudo-terminal refuses;
   this lets those two requests succeed (TIOCMGET reads 0) so that the port opens on a pty. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <asm/ioctls.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result < 0 && (request == TIOCMGET || request == TIOCMSET)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
