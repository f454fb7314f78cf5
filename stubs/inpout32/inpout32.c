/*
 * Stand-in for the inpout32 port I/O driver where there is none, such as Linux: built as
 * libinpout32.so, it is what DllImport("inpout32.dll") loads under Mono. Every port is a byte that
 * reads back what was last written to it. One Super I/O chip sits where the environment variable
 * INPOUT32_CHIP says, as index:vendor:chip in hex (e.g. 4e:1934:1010); it is read at each access.
 * Its index port keeps the register number last written, and its data port, one above, reads and
 * writes that configuration register: 0x20/0x21 answer the chip ID, 0x23/0x24 the vendor ID, 0x07
 * selects the logical device, and registers from 0x30 up are kept per logical device. Of the pairs
 * 0x2E/0x2F and 0x4E/0x4F, the one where no chip sits reads 0xFF. Where INPOUT32_LOG names a file,
 * each Out32 appends a line "Out32 port value" to it, in hex.
 */
#include <stdio.h>
#include <stdlib.h>

static unsigned char ports[0x10000];
static unsigned char globalRegisters[0x30];
static unsigned char deviceRegisters[0x100][0x100];

/* Reads INPOUT32_CHIP; returns the index port, or 0 when no chip is set. */
static unsigned chip(unsigned *vendor, unsigned *id)
{
    unsigned index = 0;
    const char *setting = getenv("INPOUT32_CHIP");
    if (setting == NULL || sscanf(setting, "%x:%x:%x", &index, vendor, id) != 3)
    {
        return 0;
    }
    return index;
}

/* The configuration register that the index port selects on the chip's data port. */
static unsigned char *chipRegister(unsigned index, unsigned vendor, unsigned id)
{
    unsigned char reg = ports[index];
    if (reg >= 0x30)
    {
        return &deviceRegisters[globalRegisters[0x07]][reg];
    }
    globalRegisters[0x20] = (unsigned char)(id >> 8);
    globalRegisters[0x21] = (unsigned char)id;
    globalRegisters[0x23] = (unsigned char)(vendor >> 8);
    globalRegisters[0x24] = (unsigned char)vendor;
    return &globalRegisters[reg];
}

void Out32(unsigned short port, short data)
{
    unsigned vendor, id;
    unsigned index = chip(&vendor, &id);
    const char *log = getenv("INPOUT32_LOG");
    if (log != NULL && *log != '\0')
    {
        FILE *file = fopen(log, "a");
        if (file != NULL)
        {
            fprintf(file, "Out32 %x %x\n", port, (unsigned char)data);
            fclose(file);
        }
    }
    if (index != 0 && port == index + 1)
    {
        *chipRegister(index, vendor, id) = (unsigned char)data;
        return;
    }
    ports[port] = (unsigned char)data;
}

short Inp32(unsigned short port)
{
    unsigned vendor, id;
    unsigned index = chip(&vendor, &id);
    if (index != 0 && port == index + 1)
    {
        return *chipRegister(index, vendor, id);
    }
    if ((port == 0x2e || port == 0x2f || port == 0x4e || port == 0x4f) && (port & ~1u) != index)
    {
        return 0xff;
    }
    return ports[port];
}
