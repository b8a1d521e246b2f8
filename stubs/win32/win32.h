/* Stand-in for Windows: shared types of the C library that takes the place of the Windows
   DLLs MiveZa calls when it runs on Linux under Mono (see MiveZa.exe.config). */
#ifndef MIVEZA_WIN32_H
#define MIVEZA_WIN32_H
#include <errno.h>
#include <stdint.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;
typedef void *HANDLE;

#define INVALID_HANDLE_VALUE ((HANDLE)(intptr_t)-1)
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259

/* Mono reads errno as the last Win32 error of a SetLastError import. */
#define FAIL(code) (errno = (code), 0)

/* US layout, shared by MapVirtualKey, GetKeyNameText and the keyboard hook. */
DWORD us_scan_to_vk(DWORD scan, int extended, int sided);

/* Physical disks from the host folder (disk.c), for CreateFileW and DeviceIoControl. */
HANDLE disk_open(const char *path);
BOOL disk_ioctl(HANDLE h, DWORD code, const uint8_t *in, DWORD inSize, uint8_t *out, DWORD outSize, DWORD *returned);
#endif
