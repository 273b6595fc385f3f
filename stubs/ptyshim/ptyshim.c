/* Stand-in for the lines and framing of a real serial port, so that Mono's SerialPort can open a
 * pseudo-terminal (one end of a socat pty pair) in place of the CU's serial port or modem.
 * Loaded with LD_PRELOAD; it is no part of the CU program.
 * Build: gcc -shared -fPIC -o libptyshim.so ptyshim.c -ldl
 * Use:   LD_PRELOAD=stubs/ptyshim/libptyshim.so mono <exe> ...
 * A pty has no modem lines: TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC fail there with ENOTTY, and
 * SerialPort.Open throws "Inappropriate ioctl for device". On a pty these four succeed here: DTR
 * and RTS keep what was last set, and carrier (CD), CTS and DSR are always present.
 * A pty also keeps 8 data bits and no parity, and glibc's tcsetattr then fails with EINVAL when
 * 7 bits or a parity were asked for (SerialPort.Open throws "Invalid argument"). On a pty that
 * call is made again with 8 bits and no parity, which is what the pty does anyway.
 * A baud rate outside the standard list makes Mono set a custom divisor with TIOCGSERIAL and
 * TIOCSSERIAL, which a pty refuses (ENOTTY); on a pty these two succeed here and change nothing.
 * Everything else, and any call on a real port, goes to the real ioctl and tcsetattr. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <linux/serial.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>

static int modem_lines = TIOCM_DTR | TIOCM_RTS;

/* Unix98 pty slaves (/dev/pts/N) have the majors 136 to 143. */
static int is_pty(int fd)
{
    struct stat st;
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && is_pty(fd))
    {
        switch (request)
        {
        case TIOCMGET:
            *(int *)arg = modem_lines | TIOCM_CD | TIOCM_CTS | TIOCM_DSR;
            return 0;
        case TIOCMSET:
            modem_lines = *(int *)arg & (TIOCM_DTR | TIOCM_RTS);
            return 0;
        case TIOCMBIS:
            modem_lines |= *(int *)arg & (TIOCM_DTR | TIOCM_RTS);
            return 0;
        case TIOCMBIC:
            modem_lines &= ~*(int *)arg;
            return 0;
        case TIOCGSERIAL:
            *(struct serial_struct *)arg = (struct serial_struct){ 0 };
            return 0;
        case TIOCSSERIAL:
            return 0;
        }
        errno = ENOTTY;
    }
    return result;
}

int tcsetattr(int fd, int optional_actions, const struct termios *termios_p)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    struct termios eight_bits;
    int result;

    if (!real_tcsetattr)
        real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");

    result = real_tcsetattr(fd, optional_actions, termios_p);
    if (result == -1 && errno == EINVAL && is_pty(fd))
    {
        eight_bits = *termios_p;
        eight_bits.c_cflag = (eight_bits.c_cflag & ~(CSIZE | PARENB)) | CS8;
        result = real_tcsetattr(fd, optional_actions, &eight_bits);
    }
    return result;
}
