/* Stand-in for Windows: kernel32 and tbs functions MiveZa calls, answered from the Linux
   kernel. Loaded by Mono in place of the Windows DLLs (see MiveZa.exe.config). */
#include <stdio.h>
#include <stdlib.h>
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
    return 1;
}

/* FirmwareTypeBios = 1, FirmwareTypeUefi = 2: the kernel shows EFI firmware under sysfs. */
BOOL GetFirmwareType(int *type)
{
    *type = access("/sys/firmware/efi", F_OK) == 0 ? 2 : 1;
    return 1;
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

/* ---- memory for the RAM test: VirtualAlloc as mmap, VirtualLock as mlock ---- */
#include <pthread.h>
#include <sys/mman.h>
#include <sys/resource.h>

#define MEM_RELEASE 0x8000
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_ADDRESS 487

/* MEM_RELEASE frees a whole allocation given only its address, so each block's size is kept. */
static struct block { void *addr; size_t size; struct block *next; } *blocks;
static pthread_mutex_t blocks_lock = PTHREAD_MUTEX_INITIALIZER;

void *VirtualAlloc(void *addr, size_t size, DWORD type, DWORD protect)
{
    void *p = mmap(addr, size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
    struct block *b = malloc(sizeof *b);
    if (p == MAP_FAILED || !b) {
        if (p != MAP_FAILED) munmap(p, size);
        free(b);
        errno = ERROR_NOT_ENOUGH_MEMORY;
        return NULL;
    }
    b->addr = p; b->size = size;
    pthread_mutex_lock(&blocks_lock);
    b->next = blocks; blocks = b;
    pthread_mutex_unlock(&blocks_lock);
    return p;
}

BOOL VirtualFree(void *addr, size_t size, DWORD type)
{
    if (type != MEM_RELEASE || size != 0) return FAIL(ERROR_INVALID_PARAMETER);
    pthread_mutex_lock(&blocks_lock);
    struct block **pb = &blocks, *b;
    while ((b = *pb) && b->addr != addr) pb = &b->next;
    if (b) *pb = b->next;
    pthread_mutex_unlock(&blocks_lock);
    if (!b) return FAIL(ERROR_INVALID_ADDRESS);
    munmap(b->addr, b->size);
    free(b);
    return 1;
}

BOOL VirtualLock(void *addr, size_t size)
{
    return mlock(addr, size) == 0 ? 1 : FAIL(ERROR_NOT_ENOUGH_MEMORY);
}

/* Windows lets a process lock as much as its minimum working set: here the locked-memory limit. */
BOOL SetProcessWorkingSetSize(HANDLE process, size_t min, size_t max)
{
    struct rlimit r;
    if (min == (size_t)-1 || getrlimit(RLIMIT_MEMLOCK, &r) != 0) return 1;
    r.rlim_cur = min < r.rlim_max ? min : r.rlim_max;
    setrlimit(RLIMIT_MEMLOCK, &r);
    return 1;
}

HANDLE GetCurrentProcess(void) { return (HANDLE)(intptr_t)-1; }

/* Linux has no per-thread sleep request to hand on: accepted, with a non-zero answer for success. */
DWORD SetThreadExecutionState(DWORD flags) { return 0x80000000u; }   /* ES_CONTINUOUS */
