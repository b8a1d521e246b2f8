/* Stand-in for Windows: user32 functions MiveZa calls, answered from the X server and a US
   keyboard layout. Loaded by Mono in place of user32.dll (see MiveZa.exe.config). */
#include <stdio.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/extensions/Xrandr.h>
#include "win32.h"

BOOL SetProcessDPIAware(void) { return 1; }

typedef struct {
    WCHAR dmDeviceName[32];
    int16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    int32_t dmFields, dmPositionX, dmPositionY, dmDisplayOrientation, dmDisplayFixedOutput;
    int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    WCHAR dmFormName[32];
    int16_t dmLogPixels;
    int32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    int32_t dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2,
            dmPanningWidth, dmPanningHeight;
} DEVMODEW;

/* The current mode of the X screen. A screen that reports no refresh rate (a virtual frame
   buffer) gives no mode, as a display driver without one would. */
BOOL EnumDisplaySettingsW(const WCHAR *device, int mode, DEVMODEW *dm)
{
    Display *d = XOpenDisplay(NULL);
    if (!d) return FAIL(ERROR_INVALID_PARAMETER);
    int s = DefaultScreen(d);
    short rate = 0;
    XRRScreenConfiguration *c = XRRGetScreenInfo(d, RootWindow(d, s));
    if (c) { rate = XRRConfigCurrentRate(c); XRRFreeScreenConfigInfo(c); }
    int ok = rate > 0;
    if (ok) {
        dm->dmPelsWidth = DisplayWidth(d, s);
        dm->dmPelsHeight = DisplayHeight(d, s);
        dm->dmDisplayFrequency = rate;
    }
    XCloseDisplay(d);
    return ok ? 1 : FAIL(ERROR_INVALID_PARAMETER);
}

/* ---- US keyboard layout: set-1 scan codes to virtual keys ---- */
static const uint8_t base_vk[0x77] = {
    [0x01] = 0x1B, [0x02] = '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', 0xBD, 0xBB, 0x08,
    0x09, 'Q', 'W', 'E', 'R', 'T', 'Y', 'U', 'I', 'O', 'P', 0xDB, 0xDD, 0x0D,
    0x11, 'A', 'S', 'D', 'F', 'G', 'H', 'J', 'K', 'L', 0xBA, 0xDE, 0xC0,
    0x10, 0xDC, 'Z', 'X', 'C', 'V', 'B', 'N', 'M', 0xBC, 0xBE, 0xBF, 0x10,
    0x6A, 0x12, 0x20, 0x14, 0x70, 0x71, 0x72, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79,
    0x90, 0x91, 0x24, 0x26, 0x21, 0x6D, 0x25, 0x0C, 0x27, 0x6B, 0x23, 0x28, 0x22, 0x2D, 0x2E,
    [0x54] = 0x2C, [0x56] = 0xE2, 0x7A, 0x7B,
    [0x64] = 0x7C, 0x7D, 0x7E, 0x7F, 0x80, 0x81, 0x82, 0x83, 0x84, 0x85, 0x86, [0x76] = 0x87,
};

DWORD us_scan_to_vk(DWORD scan, int extended, int sided)
{
    if (extended) {
        switch (scan) {
        case 0x1C: return 0x0D;
        case 0x1D: return sided ? 0xA3 : 0x11;
        case 0x35: return 0x6F;
        case 0x37: return 0x2C;
        case 0x38: return sided ? 0xA5 : 0x12;
        case 0x5B: case 0x5C: case 0x5D: return scan;
        case 0x47: case 0x48: case 0x49: case 0x4B: case 0x4D:
        case 0x4F: case 0x50: case 0x51: case 0x52: case 0x53: return base_vk[scan];
        }
        return 0;
    }
    if (scan >= sizeof base_vk) return 0;
    if (sided) switch (scan) {
        case 0x1D: return 0xA2;
        case 0x2A: return 0xA0;
        case 0x36: return 0xA1;
        case 0x38: return 0xA4;
    }
    return base_vk[scan];
}

static DWORD vk_char(DWORD vk)
{
    if ((vk >= '0' && vk <= '9') || (vk >= 'A' && vk <= 'Z')) return vk;
    if (vk >= 0x60 && vk <= 0x69) return '0' + vk - 0x60;
    switch (vk) {
    case 0x08: return '\b'; case 0x09: return '\t'; case 0x0D: return '\r'; case 0x1B: return 0x1B;
    case 0x20: return ' '; case 0x6A: return '*'; case 0x6B: return '+'; case 0x6D: return '-';
    case 0x6E: return '.'; case 0x6F: return '/'; case 0xBA: return ';'; case 0xBB: return '=';
    case 0xBC: return ','; case 0xBD: return '-'; case 0xBE: return '.'; case 0xBF: return '/';
    case 0xC0: return '`'; case 0xDB: return '['; case 0xDC: return '\\'; case 0xDD: return ']';
    case 0xDE: return '\''; case 0xE2: return '\\';
    }
    return 0;
}

/* MAPVK_VK_TO_CHAR 2 and MAPVK_VSC_TO_VK_EX 3, the types MiveZa asks for. */
DWORD MapVirtualKeyA(DWORD code, DWORD type)
{
    switch (type) {
    case 2:
        return vk_char(code);
    case 3:
        return us_scan_to_vk(code, 0, 1);
    }
    return 0;
}

static const char *key_name(DWORD scan, int ext)
{
    static const char *fkeys[] = { "F1", "F2", "F3", "F4", "F5", "F6", "F7", "F8", "F9", "F10" };
    if (ext) switch (scan) {
        case 0x1C: return "Num Enter"; case 0x1D: return "Right Ctrl"; case 0x35: return "Num /";
        case 0x37: return "Prnt Scrn"; case 0x38: return "Right Alt"; case 0x45: return "Num Lock";
        case 0x46: return "Break"; case 0x47: return "Home"; case 0x48: return "Up";
        case 0x49: return "Page Up"; case 0x4B: return "Left"; case 0x4D: return "Right";
        case 0x4F: return "End"; case 0x50: return "Down"; case 0x51: return "Page Down";
        case 0x52: return "Insert"; case 0x53: return "Delete"; case 0x5B: return "Left Windows";
        case 0x5C: return "Right Windows"; case 0x5D: return "Application";
        default: return NULL;
    }
    if (scan >= 0x3B && scan <= 0x44) return fkeys[scan - 0x3B];
    switch (scan) {
    case 0x01: return "Esc"; case 0x0E: return "Backspace"; case 0x0F: return "Tab";
    case 0x1C: return "Enter"; case 0x1D: return "Ctrl"; case 0x2A: return "Shift";
    case 0x36: return "Right Shift"; case 0x37: return "Num *"; case 0x38: return "Alt";
    case 0x39: return "Space"; case 0x3A: return "Caps Lock"; case 0x45: return "Pause";
    case 0x46: return "Scroll Lock"; case 0x47: return "Num 7"; case 0x48: return "Num 8";
    case 0x49: return "Num 9"; case 0x4A: return "Num -"; case 0x4B: return "Num 4";
    case 0x4C: return "Num 5"; case 0x4D: return "Num 6"; case 0x4E: return "Num +";
    case 0x4F: return "Num 1"; case 0x50: return "Num 2"; case 0x51: return "Num 3";
    case 0x52: return "Num 0"; case 0x53: return "Num Del"; case 0x54: return "Sys Req";
    case 0x57: return "F11"; case 0x58: return "F12";
    }
    return NULL;
}

/* lParam as in WM_KEYDOWN: scan code in bits 16-23, extended flag in bit 24. */
int GetKeyNameTextW(int lParam, WCHAR *buf, int size)
{
    DWORD scan = (lParam >> 16) & 0xFF;
    int ext = (lParam >> 24) & 1;
    char one[2] = { 0, 0 };
    const char *name = key_name(scan, ext);
    DWORD vk = us_scan_to_vk(scan, ext, 0);
    char fn[8];
    if (!name && vk >= 0x7C && vk <= 0x87) { snprintf(fn, sizeof fn, "F%u", vk - 0x6F); name = fn; }
    if (!name && vk_char(vk) > ' ') { one[0] = (char)vk_char(vk); name = one; }
    if (!name || size <= 0) return 0;
    int n = 0;
    for (; name[n] && n < size - 1; n++) buf[n] = (unsigned char)name[n];
    buf[n] = 0;
    return n;
}

