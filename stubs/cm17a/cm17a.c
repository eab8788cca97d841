/* Stand-in for an X10 CM17A Firecracker on a serial port, a device that no machine here has.
 * Built into a shared library and preloaded into mono (LD_PRELOAD), with a pseudo-terminal from
 * socat as the port. Where the real ioctl fails with ENOTTY it answers the modem-line requests
 * from its own DTR/RTS state, and reads the lines as the transmitter does: from both lines high,
 * RTS dropped alone is a 0 bit and DTR dropped alone is a 1 bit. Closing the port drops both
 * lines and ends the frame: the bits received since the port was opened are appended, as one
 * line, to the file named by the environment variable CM17A_LOG. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/ioctl.h>

#define MAX_FD 1024
#define MAX_BITS 256
#define BOTH_LINES (TIOCM_DTR | TIOCM_RTS)

static int lines[MAX_FD];
static char opened[MAX_FD];
static char bits[MAX_FD][MAX_BITS];
static int bitCount[MAX_FD];

static void set_lines(int fd, int state)
{
    state &= BOTH_LINES;
    if (lines[fd] == BOTH_LINES && bitCount[fd] < MAX_BITS)
    {
        if (state == TIOCM_DTR)
            bits[fd][bitCount[fd]++] = '0';
        else if (state == TIOCM_RTS)
            bits[fd][bitCount[fd]++] = '1';
    }
    lines[fd] = state;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int rc = real_ioctl(fd, request, arg);
    if (rc == 0 || errno != ENOTTY || fd < 0 || fd >= MAX_FD)
        return rc;
    switch (request)
    {
    case TIOCMGET:
        *(int *)arg = lines[fd];
        break;
    case TIOCMSET:
        set_lines(fd, *(int *)arg);
        break;
    case TIOCMBIS:
        set_lines(fd, lines[fd] | *(int *)arg);
        break;
    case TIOCMBIC:
        set_lines(fd, lines[fd] & ~*(int *)arg);
        break;
    default:
        return rc;
    }
    opened[fd] = 1;
    return 0;
}

int close(int fd)
{
    static int (*real_close)(int);
    if (!real_close)
        real_close = (int (*)(int))dlsym(RTLD_NEXT, "close");
    if (fd >= 0 && fd < MAX_FD && opened[fd])
    {
        const char *path = getenv("CM17A_LOG");
        FILE *log = path ? fopen(path, "a") : NULL;
        if (log)
        {
            fprintf(log, "%.*s\n", bitCount[fd], bits[fd]);
            fclose(log);
        }
        opened[fd] = 0;
        lines[fd] = 0;
        bitCount[fd] = 0;
    }
    return real_close(fd);
}
