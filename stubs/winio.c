/* Stand-in for the WinIo device library (built as WinIo64.dll, an ELF shared library despite
 * the name). It does no real port I/O: the 65536 I/O ports are the bytes of one ordinary file,
 * port p being the byte at offset p. The file is named by WINIO_PORTS, else ports.bin in the
 * current folder. BOOL is an int, non-zero for true. */
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <unistd.h>

static int fd = -1;

int InitializeWinIo(void)
{
    const char *path = getenv("WINIO_PORTS");
    fd = open(path ? path : "ports.bin", O_RDWR | O_CREAT, 0644);
    return fd >= 0;
}

int ShutdownWinIo(void)
{
    close(fd);
    fd = -1;
    return 1;
}

/* Writes the low size bytes of val at offset port, lowest byte first. */
int SetPortVal(uint16_t port, uint32_t val, uint16_t size)
{
    unsigned char b[4];
    int i;
    for (i = 0; i < size && i < 4; i++)
        b[i] = val >> (8 * i);
    return pwrite(fd, b, i, port) == i;
}

/* Reads size bytes from offset port into *val, lowest byte first; past the end reads as 0. */
int GetPortVal(uint16_t port, uint32_t *val, uint16_t size)
{
    unsigned char b[4] = { 0 };
    int i;
    if (pread(fd, b, size < 4 ? size : 4, port) < 0)
        return 0;
    *val = 0;
    for (i = 0; i < 4; i++)
        *val |= (uint32_t) b[i] << (8 * i);
    return 1;
}
