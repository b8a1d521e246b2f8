/* Stand-in for Windows: the setupapi device-interface calls for USB hubs, CreateFile and the
   hub IOCTLs MiveZa calls (node information, connection information, the product string,
   connector properties, USB 3 speed), answered from the Linux USB tree in sysfs: hubs, their
   ports, speed, connect_type and the product strings of the devices attached. The tree's root
   is MIVEZA_USB_SYSFS, or else /sys/bus/usb/devices. A disk goes to disk.c.
   Loaded by Mono in place of setupapi.dll and kernel32.dll (see MiveZa.exe.config). */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "win32.h"

#define IOCTL_USB_GET_NODE_INFORMATION 0x220408
#define IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION 0x220410
#define IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX 0x220448
#define IOCTL_USB_GET_PORT_CONNECTOR_PROPERTIES 0x220454
#define IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX_V2 0x22045C

static const uint8_t hub_guid[16] = { 0x88, 0x0e, 0x8a, 0xf1, 0x0c, 0xc3, 0xd0, 0x11,
                                      0x88, 0x15, 0x00, 0xa0, 0xc9, 0x06, 0xbe, 0xd8 };
static const char path_prefix[] = "\\\\?\\usb#sysfs#";
static const char path_suffix[] = "#{f18a0e88-c30c-11d0-8815-00a0c906bed8}";

static const char *root(void)
{
    const char *r = getenv("MIVEZA_USB_SYSFS");
    return r && *r ? r : "/sys/bus/usb/devices";
}

/* The first line of root/dir/file, trimmed; "" when missing. */
static const char *attr(const char *dir, const char *file, char *buf, size_t size)
{
    char path[512];
    snprintf(path, sizeof path, "%s/%s/%s", root(), dir, file);
    buf[0] = 0;
    FILE *f = fopen(path, "r");
    if (f) {
        if (!fgets(buf, (int)size, f)) buf[0] = 0;
        fclose(f);
    }
    size_t n = strlen(buf);
    while (n && (buf[n - 1] == '\n' || buf[n - 1] == ' ')) buf[--n] = 0;
    char *s = buf;
    while (*s == ' ') s++;
    return s;
}

static long num(const char *dir, const char *file, int base)
{
    char buf[64];
    return strtol(attr(dir, file, buf, sizeof buf), NULL, base);
}

static int is_hub(const char *dev)
{
    char buf[16];
    return !strchr(dev, ':') && strcmp(attr(dev, "bDeviceClass", buf, sizeof buf), "09") == 0;
}

/* Root hubs (usbN) first, then the others, each in name order. */
static int hub_order(const struct dirent **a, const struct dirent **b)
{
    int ra = strncmp((*a)->d_name, "usb", 3) == 0, rb = strncmp((*b)->d_name, "usb", 3) == 0;
    return ra != rb ? rb - ra : strcmp((*a)->d_name, (*b)->d_name);
}

/* The device on a hub's port: port N of usbB is B-N, of hub H it is H.N. */
static void child(const char *hub, int port, char *out, size_t size)
{
    if (strncmp(hub, "usb", 3) == 0) snprintf(out, size, "%s-%d", hub + 3, port);
    else snprintf(out, size, "%s.%d", hub, port);
}

static int present(const char *dev)
{
    char buf[16];
    return attr(dev, "speed", buf, sizeof buf)[0] != 0;
}

/* Link speed in Mbit/s as USB_DEVICE_SPEED: low, full, high, super. */
static int speed(const char *dev)
{
    char buf[32];
    double mbit = atof(attr(dev, "speed", buf, sizeof buf));
    return mbit < 12 ? 0 : mbit < 480 ? 1 : mbit < 5000 ? 2 : 3;
}

/* ---- setupapi ---- */
typedef struct { uint32_t cbSize; uint8_t guid[16]; uint32_t flags; uintptr_t reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { int count; char names[64][64]; } DEVICE_SET;

HANDLE SetupDiGetClassDevsW(const uint8_t *guid, const WCHAR *enumerator, HANDLE parent, DWORD flags)
{
    DEVICE_SET *set = calloc(1, sizeof *set);
    struct dirent **list;
    int n = memcmp(guid, hub_guid, 16) == 0 ? scandir(root(), &list, NULL, hub_order) : -1;
    for (int i = 0; i < n; i++) {
        if (is_hub(list[i]->d_name) && set->count < 64)
            snprintf(set->names[set->count++], sizeof set->names[0], "%.63s", list[i]->d_name);
        free(list[i]);
    }
    if (n >= 0) free(list);
    return set;
}

BOOL SetupDiEnumDeviceInterfaces(DEVICE_SET *set, void *devInfo, const uint8_t *guid, DWORD index,
                                 SP_DEVICE_INTERFACE_DATA *data)
{
    if (data->cbSize != sizeof *data) return FAIL(ERROR_INVALID_PARAMETER);
    if ((int)index >= set->count) return FAIL(ERROR_NO_MORE_ITEMS);
    data->reserved = index + 1;
    return 1;
}

/* SP_DEVICE_INTERFACE_DETAIL_DATA_W: cbSize, then the device path. */
BOOL SetupDiGetDeviceInterfaceDetailW(DEVICE_SET *set, SP_DEVICE_INTERFACE_DATA *data, uint8_t *detail,
                                      DWORD size, DWORD *required, void *devInfo)
{
    if (!data->reserved || (int)data->reserved > set->count) return FAIL(ERROR_INVALID_PARAMETER);
    char path[256];
    snprintf(path, sizeof path, "%s%s%s", path_prefix, set->names[data->reserved - 1], path_suffix);
    DWORD need = 4 + (strlen(path) + 1) * 2;
    if (required) *required = need;
    if (!detail || size < need) return FAIL(ERROR_INSUFFICIENT_BUFFER);
    if (*(uint32_t *)detail != sizeof(void *)) return FAIL(ERROR_INVALID_PARAMETER);   /* 8 on 64-bit */
    WCHAR *w = (WCHAR *)(detail + 4);
    for (size_t i = 0; i <= strlen(path); i++) w[i] = (unsigned char)path[i];
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(DEVICE_SET *set) { free(set); return 1; }

/* ---- hubs opened by path; Mono closes file handles itself, so the values stay out of the
   range of file descriptors and each hub keeps one ---- */
#define HUB_HANDLE 0x4D5A0000u
static char opened[64][64];
static int opened_count;

HANDLE CreateFileW(const WCHAR *name, DWORD access, DWORD share, void *security, DWORD creation,
                   DWORD flags, HANDLE tmpl)
{
    char path[256];
    size_t n = 0;
    for (; name[n] && n < sizeof path - 1; n++) path[n] = name[n] < 128 ? (char)name[n] : '?';
    path[n] = 0;
    size_t pre = strlen(path_prefix), suf = strlen(path_suffix);
    if (n > pre + suf && strncmp(path, path_prefix, pre) == 0 && strcmp(path + n - suf, path_suffix) == 0) {
        path[n - suf] = 0;
        const char *hub = path + pre;
        if (is_hub(hub)) {
            for (int i = 0; i < opened_count; i++)
                if (strcmp(opened[i], hub) == 0) return (HANDLE)(uintptr_t)(HUB_HANDLE + i);
            if (opened_count < 64) {
                snprintf(opened[opened_count], sizeof opened[0], "%.63s", hub);
                return (HANDLE)(uintptr_t)(HUB_HANDLE + opened_count++);
            }
        }
    }
    return disk_open(path);
}

/* A UTF-8 sysfs string as a USB string descriptor (UTF-16LE after a 2-byte header). */
static int string_descriptor(const char *s, uint8_t *out, int room)
{
    int n = 2;
    for (const unsigned char *p = (const unsigned char *)s; *p && n + 2 <= room && n + 2 <= 254;) {
        unsigned c = *p++;
        if (c >= 0xE0 && p[0] && p[1]) { c = (c & 0x0F) << 12 | (p[0] & 0x3F) << 6 | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0 && p[0]) { c = (c & 0x1F) << 6 | (p[0] & 0x3F); p++; }
        out[n++] = c & 0xFF;
        out[n++] = c >> 8;
    }
    out[0] = (uint8_t)n;
    out[1] = 3;
    return n;
}

BOOL DeviceIoControl(HANDLE h, DWORD code, uint8_t *in, DWORD inSize, uint8_t *out, DWORD outSize,
                     DWORD *returned, void *overlapped)
{
    uintptr_t i = (uintptr_t)h - HUB_HANDLE;
    if ((uintptr_t)h < HUB_HANDLE || i >= (uintptr_t)opened_count) return disk_ioctl(h, code, in, inSize, out, outSize, returned);
    const char *hub = opened[i];
    int ports = (int)num(hub, "maxchild", 10), port = inSize >= 4 ? *(int32_t *)in : 0;
    char dev[96], buf[256];
    if (code == IOCTL_USB_GET_NODE_INFORMATION) {
        if (outSize < 76) return FAIL(ERROR_INSUFFICIENT_BUFFER);
        memset(out, 0, 76);
        out[6] = (uint8_t)ports;   /* UsbHub, then the hub descriptor's bNumberOfPorts */
        *returned = 76;
        return 1;
    }
    if (port < 1 || port > ports) return FAIL(ERROR_INVALID_PARAMETER);
    child(hub, port, dev, sizeof dev);
    int on = present(dev);
    switch (code) {
    case IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX:
        if (outSize < 35) return FAIL(ERROR_INSUFFICIENT_BUFFER);
        memset(out, 0, 35);
        *(int32_t *)out = port;
        if (on) {
            uint8_t *d = out + 4;   /* USB_DEVICE_DESCRIPTOR */
            *(uint16_t *)(d + 8) = (uint16_t)num(dev, "idVendor", 16);
            *(uint16_t *)(d + 10) = (uint16_t)num(dev, "idProduct", 16);
            d[15] = attr(dev, "product", buf, sizeof buf)[0] ? 2 : 0;   /* iProduct */
            out[23] = (uint8_t)speed(dev);
            out[31] = 1;   /* DeviceConnected */
        }
        *returned = 35;
        return 1;
    case IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION: {
        int type = in[7], index = in[6], want = *(uint16_t *)(in + 10);
        const char *product = attr(dev, "product", buf, sizeof buf);
        if (!on || type != 3 || index != 2 || !product[0] || outSize < 12) return FAIL(ERROR_INVALID_PARAMETER);
        int room = (int)outSize - 12 < want ? (int)outSize - 12 : want;
        memmove(out, in, 12);
        *returned = 12 + string_descriptor(product, out + 12, room);
        return 1;
    }
    case IOCTL_USB_GET_PORT_CONNECTOR_PROPERTIES: {
        char name[128];
        if (outSize < 18) return FAIL(ERROR_INSUFFICIENT_BUFFER);
        memset(out, 0, 18);
        *(int32_t *)out = port;
        *(uint32_t *)(out + 4) = 18;
        /* The port's sysfs entry sits under the hub's interface: usb1-port2 in 1-0:1.0. */
        if (strncmp(hub, "usb", 3) == 0) snprintf(name, sizeof name, "%s-0:1.0/%s-port%d", hub + 3, hub, port);
        else snprintf(name, sizeof name, "%s:1.0/%s-port%d", hub, hub, port);
        const char *type = attr(name, "connect_type", buf, sizeof buf);
        out[8] = strcmp(type, "hardwired") != 0 && strcmp(type, "not used") != 0;   /* PortIsUserConnectable */
        *returned = 18;
        return 1;
    }
    case IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX_V2: {
        if (inSize < 16 || outSize < 16 || *(uint32_t *)(in + 4) != 16) return FAIL(ERROR_INVALID_PARAMETER);
        double mbit = atof(attr(dev, "speed", buf, sizeof buf));
        memmove(out, in, 8);
        *(uint32_t *)(out + 12) = on ? (mbit >= 5000 ? 1 | 2 : 0) | (mbit >= 10000 ? 4 | 8 : 0) : 0;
        *returned = 16;
        return 1;
    }
    }
    return FAIL(ERROR_INVALID_PARAMETER);
}
