/* Stand-in for Windows: kernel32, tbs and dwmapi functions MiveZa calls, answered from the
   Linux kernel. Loaded by Mono in place of the Windows DLLs (see MiveZa.exe.config). */
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include "win32.h"

typedef struct {
    DWORD dwLength, dwMemoryLoad;
    uint64_t ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile,
             ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

/* A "Name:  value kB" line of /proc/meminfo, in bytes. */
static uint64_t meminfo(const char *name)
{
    char line[256];
    uint64_t kb = 0;
    size_t n = strlen(name);
    FILE *f = fopen("/proc/meminfo", "r");
    if (!f) return 0;
    while (fgets(line, sizeof line, f))
        if (strncmp(line, name, n) == 0 && line[n] == ':') { sscanf(line + n + 1, "%lu", &kb); break; }
    fclose(f);
    return kb * 1024;
}

BOOL GlobalMemoryStatusEx(MEMORYSTATUSEX *m)
{
    if (m->dwLength != sizeof *m) return FAIL(ERROR_INVALID_PARAMETER);
    m->ullTotalPhys = meminfo("MemTotal");
    m->ullAvailPhys = meminfo("MemAvailable");
    m->ullTotalPageFile = m->ullTotalPhys + meminfo("SwapTotal");
    m->ullAvailPageFile = m->ullAvailPhys + meminfo("SwapFree");
    /* The user half of a 47-bit address space, as 64-bit Windows gives it. */
    m->ullTotalVirtual = m->ullAvailVirtual = 0x7FFFFFFE0000ULL;
    m->ullAvailExtendedVirtual = 0;
    m->dwMemoryLoad = m->ullTotalPhys ? (DWORD)((m->ullTotalPhys - m->ullAvailPhys) * 100 / m->ullTotalPhys) : 0;
    return 1;
}

/* FirmwareTypeBios = 1, FirmwareTypeUefi = 2: the kernel shows EFI firmware under sysfs. */
BOOL GetFirmwareType(int *type)
{
    *type = access("/sys/firmware/efi", F_OK) == 0 ? 2 : 1;
    return 1;
}

/* The Linux disk and hub devices are not reachable by these names: a device is not found. */
HANDLE CreateFileW(const WCHAR *name, DWORD access, DWORD share, void *security, DWORD creation,
                   DWORD flags, HANDLE tmpl)
{
    errno = ERROR_FILE_NOT_FOUND;
    return INVALID_HANDLE_VALUE;
}

BOOL DeviceIoControl(HANDLE h, DWORD code, void *in, DWORD inSize, void *out, DWORD outSize,
                     DWORD *returned, void *overlapped)
{
    return FAIL(ERROR_INVALID_HANDLE);
}

typedef struct { uint32_t structVersion, tpmVersion, tpmInterfaceType, tpmImpRevision; } TPM_DEVICE_INFO;
#define TBS_SUCCESS 0u
#define TBS_E_TPM_NOT_FOUND 0x8028400Fu

/* A TPM the kernel knows shows under /sys/class/tpm; without one, TBS's "not found". */
uint32_t Tbsi_GetDeviceInfo(uint32_t size, TPM_DEVICE_INFO *info)
{
    int major = 0;
    FILE *f = fopen("/sys/class/tpm/tpm0/tpm_version_major", "r");
    if (!f) return TBS_E_TPM_NOT_FOUND;
    if (fscanf(f, "%d", &major) != 1) major = 0;
    fclose(f);
    if (major == 0) return TBS_E_TPM_NOT_FOUND;
    memset(info, 0, size < sizeof *info ? size : sizeof *info);
    info->structVersion = 1;
    info->tpmVersion = major == 2 ? 2 : 1;   /* TPM_VERSION_20 / TPM_VERSION_12 */
    return TBS_SUCCESS;
}

/* Any non-zero module handle: the keyboard hook does not need a real one. */
HANDLE GetModuleHandleW(const WCHAR *name) { return (HANDLE)1; }
