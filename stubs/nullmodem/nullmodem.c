/*
 * nullmodem.c - a device stand-in for the modem-control lines of a serial port, on a
 * pseudo-terminal, for tests and trials. It is not part of the program.
 *
 * A pty pair made by socat serves as a serial cable, but a pty has no modem lines: the kernel
 * refuses TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC on it (ENOTTY), so .NET's SerialPort fails
 * in Open() when it sets DTR. Loaded with LD_PRELOAD, this library wraps ioctl(): where the real
 * call refuses one of those four requests on a pty slave (/dev/pts/N), it answers instead from
 * two state files. Every other call goes to the real ioctl untouched; nothing else needed
 * wrapping (TIOCEXCL, TCSETS with CRTSCTS and IXON/IXOFF, poll and read/write work on a pty).
 *
 * State files, in the folder named by the environment variable NULLMODEM_DIR (unset: the
 * library does nothing), named after the pty the descriptor is open on, as its link in
 * /proc/self/fd shows it: /dev/pts/7 gives
 *     pts7.out  the output lines the program sets: DTR, RTS (written by this library)
 *     pts7.in   the input lines the program reads: DSR, CD, RI, CTS (written by the test)
 * Format: the names of the lines that are on, separated by blanks or newlines, e.g. "DTR RTS";
 * an empty or missing file means no line is on. Reading .in, names are case-insensitive, DCD is
 * taken for CD and RNG for RI, other words are ignored. This library writes .out whole through a
 * temporary file and rename(), as "DTR RTS\n", "DTR\n", "RTS\n" or an empty file; a test should
 * write .in the same way (echo DSR >f.tmp && mv f.tmp pts7.in) so that a read never sees it
 * half written. A missing .out reads as no output line on: unlike a real port, opening the pty
 * does not raise DTR and RTS; the program's own DtrEnable = true does. Closing the port leaves
 * .out as it was. TIOCMGET reports the .out lines with the .in lines. Only pty slaves are
 * served: a pty master's link is /dev/ptmx, the same for every pair.
 *
 * Build:  gcc -shared -fPIC -O2 -o libnullmodem.so nullmodem.c -ldl
 *
 * Use (socat's links point at the slaves; realpath gives the /dev/pts/N name):
 *     mkdir -p /tmp/nm && socat pty,raw,echo=0,link=/tmp/nm/modem pty,raw,echo=0,link=/tmp/nm/dte &
 *     n=$(basename "$(realpath /tmp/nm/modem)")          # e.g. "7" for /dev/pts/7
 *     LD_PRELOAD=$PWD/libnullmodem.so NULLMODEM_DIR=/tmp/nm dotnet prog.dll /tmp/nm/modem &
 *     cat /tmp/nm/pts$n.out                              # "DTR" once the program opened the port
 *     echo 'DSR CD' >/tmp/nm/pts$n.in.tmp && mv /tmp/nm/pts$n.in.tmp /tmp/nm/pts$n.in
 * Bytes written to /tmp/nm/dte reach the program, and what it writes can be read there.
 *
 * What .NET's SerialPort (System.IO.Ports 10) does with it: reads DsrHolding, CDHolding and
 * CtsHolding with TIOCMGET on each access; while a PinChanged handler is hooked (before or after
 * Open) its I/O loop polls TIOCMGET about every millisecond and raises PinChanged a few
 * milliseconds after .in changes: DsrChanged, CDChanged, CtsChanged, and Ring, on both edges of
 * RI (so RI on, then off, gives two Ring events). Lines already on at Open raise no event.
 * CTS is only reported: a pty ignores CRTSCTS, so it never holds output back.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/ioctl.h>
#include <unistd.h>

static const struct { const char *name; int bit; } lines[] = {
    { "DTR", TIOCM_DTR }, { "RTS", TIOCM_RTS },                       /* output: .out */
    { "DSR", TIOCM_DSR }, { "CD", TIOCM_CAR }, { "DCD", TIOCM_CAR },  /* input: .in */
    { "RI", TIOCM_RNG }, { "RNG", TIOCM_RNG }, { "CTS", TIOCM_CTS },
};
#define OUT_LINES (TIOCM_DTR | TIOCM_RTS)
#define IN_LINES (TIOCM_DSR | TIOCM_CAR | TIOCM_RNG | TIOCM_CTS)

/* Puts "<NULLMODEM_DIR>/ptsN" in base; 0 if the variable is unset or fd is no pty slave. */
static int state_base(int fd, char *base, size_t size)
{
    const char *dir = getenv("NULLMODEM_DIR");
    char link[64], target[64];
    ssize_t n;

    if (dir == NULL || *dir == '\0')
        return 0;
    snprintf(link, sizeof link, "/proc/self/fd/%d", fd);
    n = readlink(link, target, sizeof target - 1);
    if (n <= 0)
        return 0;
    target[n] = '\0';
    if (strncmp(target, "/dev/pts/", 9) != 0 || target[9] == '\0'
        || strspn(target + 9, "0123456789") != strlen(target + 9))
        return 0;
    return snprintf(base, size, "%s/pts%s", dir, target + 9) < (int)size;
}

/* The lines named in the file path, kept to mask; a missing file names none. */
static int read_lines(const char *path, int mask)
{
    char buf[256], *word, *save;
    int bits = 0;
    FILE *f = fopen(path, "re");
    size_t n;

    if (f == NULL)
        return 0;
    n = fread(buf, 1, sizeof buf - 1, f);
    fclose(f);
    buf[n] = '\0';
    for (word = strtok_r(buf, " \t\r\n,", &save); word; word = strtok_r(NULL, " \t\r\n,", &save))
        for (size_t i = 0; i < sizeof lines / sizeof lines[0]; i++)
            if (strcasecmp(word, lines[i].name) == 0)
                bits |= lines[i].bit;
    return bits & mask;
}

/* Writes the output lines in bits to path, whole, through a temporary file. */
static int write_lines(const char *path, int bits)
{
    char tmp[4200];
    FILE *f;
    int ok;

    snprintf(tmp, sizeof tmp, "%s.%d.tmp", path, (int)getpid());
    f = fopen(tmp, "we");
    if (f == NULL)
        return -1;
    fputs((bits & OUT_LINES) == OUT_LINES ? "DTR RTS\n" : bits & TIOCM_DTR ? "DTR\n"
          : bits & TIOCM_RTS ? "RTS\n" : "", f);
    ok = fclose(f) == 0 && rename(tmp, path) == 0;
    if (!ok)
        unlink(tmp);
    return ok ? 0 : -1;
}

/* Answers a modem-control request on the pty whose state files start with base. */
static int fake_modem_ioctl(const char *base, unsigned long request, int *arg)
{
    char in[4100], out[4100];
    int bits;

    snprintf(in, sizeof in, "%s.in", base);
    snprintf(out, sizeof out, "%s.out", base);
    bits = read_lines(out, OUT_LINES);
    if (request == TIOCMGET) {
        *arg = bits | read_lines(in, IN_LINES);
        return 0;
    }
    if (request == TIOCMSET)
        bits = *arg;
    else if (request == TIOCMBIS)
        bits |= *arg;
    else
        bits &= ~*arg;
    return write_lines(out, bits & OUT_LINES) == 0 ? 0 : (errno = EIO, -1);
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    char base[4096];
    va_list ap;
    void *arg;
    int rc, saved;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc != -1 || (errno != ENOTTY && errno != EINVAL) || arg == NULL
        || (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC))
        return rc;
    saved = errno;
    if (!state_base(fd, base, sizeof base))
        return errno = saved, -1;
    return fake_modem_ioctl(base, request, arg);
}
