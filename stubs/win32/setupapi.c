/* Stand-in for Windows: setupapi device-interface functions MiveZa calls to find USB hubs.
   Loaded by Mono in place of setupapi.dll (see MiveZa.exe.config). */
#include "win32.h"

static int device_set;

HANDLE SetupDiGetClassDevsW(const void *guid, const WCHAR *enumerator, HANDLE parent, DWORD flags)
{
    return &device_set;
}

BOOL SetupDiEnumDeviceInterfaces(HANDLE set, void *devInfo, const void *guid, DWORD index, void *data)
{
    return FAIL(ERROR_NO_MORE_ITEMS);
}

BOOL SetupDiGetDeviceInterfaceDetailW(HANDLE set, void *data, void *detail, DWORD size, DWORD *required, void *devInfo)
{
    return FAIL(ERROR_NO_MORE_ITEMS);
}

BOOL SetupDiDestroyDeviceInfoList(HANDLE set) { return 1; }
