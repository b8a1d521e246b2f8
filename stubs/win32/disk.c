/* Stand-in for Windows: the physical disks MiveZa opens as \\.\PhysicalDriveN and queries with
   IOCTL_STORAGE_QUERY_PROPERTY (the NVMe SMART/Health log page, the disk temperature), answered
   from the host folder's disks.txt (MIVEZA_HOST, or else stubs/host), read at each call. A disk
   with no entry there is not found. Reached through CreateFileW and DeviceIoControl (usb.c). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "win32.h"

#define IOCTL_STORAGE_QUERY_PROPERTY 0x2D1400
/* Out of the range of file descriptors, as the hub handles; one per disk number. */
#define DISK_HANDLE 0x4D5B0000u
#define DISKS 256

/* The log page's fields the program reads: name in disks.txt, offset, size in bytes. */
static const struct { const char *name; int offset, size; } fields[] = {
    { "CriticalWarning", 0, 1 }, { "AvailableSpare", 3, 1 }, { "AvailableSpareThreshold", 4, 1 },
    { "PercentageUsed", 5, 1 }, { "DataUnitsRead", 32, 8 }, { "DataUnitsWritten", 48, 8 },
    { "PowerCycles", 112, 8 }, { "PowerOnHours", 128, 8 }, { "UnsafeShutdowns", 144, 8 },
    { "MediaErrors", 160, 8 },
};
#define FIELDS (int)(sizeof fields / sizeof fields[0])

typedef struct { int temp, hasTemp, nvme; long long log[FIELDS]; } DISK;

/* Disk n of disks.txt; 0 when it has no entry. */
static int load(int n, DISK *d)
{
    char path[512], line[256], key[64];
    const char *host = getenv("MIVEZA_HOST");
    snprintf(path, sizeof path, "%s/disks.txt", host && *host ? host : HOST_FOLDER);
    memset(d, 0, sizeof *d);
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    int cur = -1, found = 0, k;
    long long v;
    while (fgets(line, sizeof line, f)) {
        if (sscanf(line, " [PhysicalDrive%d]", &k) == 1) { cur = k; found |= k == n; }
        else if (cur == n && sscanf(line, " %63[A-Za-z] = %lld", key, &v) == 2) {
            if (strcmp(key, "Temperature") == 0) { d->temp = (int)v; d->hasTemp = 1; }
            for (int i = 0; i < FIELDS; i++)
                if (strcmp(key, fields[i].name) == 0) { d->log[i] = v; d->nvme = 1; }
        }
    }
    fclose(f);
    return found;
}

HANDLE disk_open(const char *path)
{
    DISK d;
    int n, end = 0;
    if (sscanf(path, "\\\\.\\PhysicalDrive%d%n", &n, &end) == 1 && !path[end] && n >= 0 && n < DISKS && load(n, &d))
        return (HANDLE)(uintptr_t)(DISK_HANDLE + n);
    errno = ERROR_FILE_NOT_FOUND;
    return INVALID_HANDLE_VALUE;
}

BOOL disk_ioctl(HANDLE h, DWORD code, const uint8_t *in, DWORD inSize, uint8_t *out, DWORD outSize, DWORD *returned)
{
    uintptr_t n = (uintptr_t)h - DISK_HANDLE;
    DISK d;
    if ((uintptr_t)h < DISK_HANDLE || n >= DISKS) return FAIL(ERROR_INVALID_HANDLE);
    if (!load((int)n, &d)) return FAIL(ERROR_FILE_NOT_FOUND);
    if (code != IOCTL_STORAGE_QUERY_PROPERTY || inSize < 12) return FAIL(ERROR_INVALID_PARAMETER);
    int32_t property = *(const int32_t *)in;
    if (property == 52 && d.hasTemp) {
        /* StorageDeviceTemperatureProperty: STORAGE_TEMPERATURE_DATA_DESCRIPTOR, one entry. */
        if (outSize < 40) return FAIL(ERROR_INSUFFICIENT_BUFFER);
        memset(out, 0, 40);
        *(uint32_t *)out = *(uint32_t *)(out + 4) = 40;
        *(uint16_t *)(out + 12) = 1;
        *(int16_t *)(out + 26) = (int16_t)d.temp;
        *returned = 40;
        return 1;
    }
    /* Storage device (50) or adapter (49) protocol-specific property: NVMe, log page, 0x02. */
    const int32_t *spec = (const int32_t *)(in + 8);
    if ((property == 50 || property == 49) && d.nvme && inSize >= 48 && spec[0] == 3 && spec[1] == 2 && spec[2] == 2) {
        if (outSize < 48 + 512) return FAIL(ERROR_INSUFFICIENT_BUFFER);
        uint8_t block[40];
        memcpy(block, in + 8, 40);   /* the caller may pass one buffer as both */
        memset(out, 0, 48 + 512);
        *(uint32_t *)out = *(uint32_t *)(out + 4) = 48;   /* STORAGE_PROTOCOL_DATA_DESCRIPTOR */
        memcpy(out + 8, block, 40);
        *(uint32_t *)(out + 24) = 40;    /* ProtocolDataOffset, from the block's start */
        *(uint32_t *)(out + 28) = 512;   /* ProtocolDataLength */
        uint8_t *page = out + 48;
        if (d.hasTemp) *(uint16_t *)(page + 1) = (uint16_t)(d.temp + 273);   /* kelvin */
        for (int i = 0; i < FIELDS; i++) memcpy(page + fields[i].offset, &d.log[i], fields[i].size);
        *returned = 48 + 512;
        return 1;
    }
    return FAIL(ERROR_INVALID_PARAMETER);
}
