/* Stand-in for Windows: the low-level keyboard hook (SetWindowsHookEx with WH_KEYBOARD_LL),
   fed by the X server's key events through the RECORD extension. Loaded by Mono in place of
   user32.dll (see MiveZa.exe.config).

   Windows calls a low-level hook on the thread that installed it, from its message loop. Here
   the events are queued by a listening thread; the host (stubs/MonoHost) registers a function
   that posts a call to mivezawin32_deliver on that thread, which hands them to the hook. */
#include <pthread.h>
#include <string.h>
#include <X11/Xlib.h>
#define BOOL X_BOOL   /* Xmd.h has its own BOOL */
#include <X11/Xproto.h>
#include <X11/extensions/record.h>
#undef BOOL
#include "win32.h"

#define WH_KEYBOARD_LL 13
#define WM_KEYDOWN 0x100
#define WM_KEYUP 0x101
#define WM_SYSKEYDOWN 0x104
#define WM_SYSKEYUP 0x105
#define LLKHF_EXTENDED 0x01

typedef struct { DWORD vkCode, scanCode, flags, time; uintptr_t dwExtraInfo; } KBDLLHOOKSTRUCT;
typedef intptr_t (*HOOKPROC)(int code, uintptr_t wParam, intptr_t lParam);

static HOOKPROC hook_proc;
static void (*host_post)(void);
static pthread_t listener;
static Display *control;
static XRecordContext context;
static int alt_held;
/* The server has enabled the context: only then can a disable end it. */
static int started;
static pthread_cond_t started_cond = PTHREAD_COND_INITIALIZER;

static struct { KBDLLHOOKSTRUCT s; DWORD msg; } queue[256];
static int queue_len;
static pthread_mutex_t queue_lock = PTHREAD_MUTEX_INITIALIZER;

/* Linux key codes (the X keycode less 8) outside 1..88, where the set-1 scan code is the key code. */
static const struct { uint16_t key, scan; uint8_t ext, vk; } keys[] = {
    { 96, 0x1C, 1, 0 }, { 97, 0x1D, 1, 0 }, { 98, 0x35, 1, 0 }, { 99, 0x37, 1, 0 }, { 100, 0x38, 1, 0 },
    { 102, 0x47, 1, 0 }, { 103, 0x48, 1, 0 }, { 104, 0x49, 1, 0 }, { 105, 0x4B, 1, 0 }, { 106, 0x4D, 1, 0 },
    { 107, 0x4F, 1, 0 }, { 108, 0x50, 1, 0 }, { 109, 0x51, 1, 0 }, { 110, 0x52, 1, 0 }, { 111, 0x53, 1, 0 },
    { 125, 0x5B, 1, 0 }, { 126, 0x5C, 1, 0 }, { 127, 0x5D, 1, 0 },
    { 69, 0x45, 1, 0x90 },    /* Num Lock: extended, unlike Pause */
    { 119, 0x45, 0, 0x13 },   /* Pause */
    { 113, 0x20, 1, 0xAD }, { 114, 0x2E, 1, 0xAE }, { 115, 0x30, 1, 0xAF }, { 163, 0x19, 1, 0xB0 },
    { 165, 0x10, 1, 0xB1 }, { 166, 0x24, 1, 0xB2 }, { 164, 0x22, 1, 0xB3 }, { 155, 0x6C, 1, 0xB4 },
    { 226, 0x6D, 1, 0xB5 }, { 157, 0x6B, 1, 0xB6 }, { 140, 0x21, 1, 0xB7 }, { 158, 0x6A, 1, 0xA6 },
    { 159, 0x69, 1, 0xA7 }, { 173, 0x67, 1, 0xA8 }, { 128, 0x68, 1, 0xA9 }, { 217, 0x65, 1, 0xAA },
    { 156, 0x66, 1, 0xAB }, { 172, 0x32, 1, 0xAC },
    { 183, 0x64, 0, 0 }, { 184, 0x65, 0, 0 }, { 185, 0x66, 0, 0 }, { 186, 0x67, 0, 0 }, { 187, 0x68, 0, 0 },
    { 188, 0x69, 0, 0 }, { 189, 0x6A, 0, 0 }, { 190, 0x6B, 0, 0 }, { 191, 0x6C, 0, 0 }, { 192, 0x6D, 0, 0 },
    { 193, 0x6E, 0, 0 }, { 194, 0x76, 0, 0 },
};

static int translate(unsigned key, unsigned state, KBDLLHOOKSTRUCT *s)
{
    DWORD scan = 0, vk = 0;
    int ext = 0;
    if (key >= 1 && key <= 88) scan = key;
    else for (size_t i = 0; i < sizeof keys / sizeof keys[0]; i++)
        if (keys[i].key == key) { scan = keys[i].scan; ext = keys[i].ext; vk = keys[i].vk; break; }
    if (!scan) return 0;
    if (!vk) vk = us_scan_to_vk(scan, ext, 1);
    /* With Num Lock on (Mod2 in X), the keypad's digits and point give the numpad keys. */
    if (!ext && (state & Mod2Mask) && scan >= 0x47 && scan <= 0x53 && scan != 0x4A && scan != 0x4E) {
        static const uint8_t pad[] = { 0x67, 0x68, 0x69, 0, 0x64, 0x65, 0x66, 0, 0x61, 0x62, 0x63, 0x60, 0x6E };
        vk = pad[scan - 0x47];
    }
    memset(s, 0, sizeof *s);
    s->vkCode = vk;
    s->scanCode = scan;
    s->flags = ext ? LLKHF_EXTENDED : 0;
    return 1;
}

static void on_record(XPointer closure, XRecordInterceptData *data)
{
    if (data->category == XRecordStartOfData) {
        pthread_mutex_lock(&queue_lock);
        started = 1;
        pthread_cond_signal(&started_cond);
        pthread_mutex_unlock(&queue_lock);
    }
    if (data->category == XRecordFromServer && data->data) {
        xEvent *e = (xEvent *)data->data;
        int type = e->u.u.type & 0x7F, down = type == KeyPress;
        unsigned key = e->u.u.detail - 8;
        KBDLLHOOKSTRUCT s;
        if ((type == KeyPress || type == KeyRelease) && translate(key, e->u.keyButtonPointer.state, &s)) {
            int is_alt = key == 56 || key == 100;
            if (is_alt && down) alt_held = 1;
            /* While Alt is held Windows sends the SYS key messages. */
            DWORD msg = alt_held ? (down ? WM_SYSKEYDOWN : WM_SYSKEYUP) : (down ? WM_KEYDOWN : WM_KEYUP);
            if (is_alt && !down) alt_held = 0;
            pthread_mutex_lock(&queue_lock);
            if (queue_len < (int)(sizeof queue / sizeof queue[0])) { queue[queue_len].s = s; queue[queue_len].msg = msg; queue_len++; }
            pthread_mutex_unlock(&queue_lock);
            if (host_post) host_post();
        }
    }
    XRecordFreeData(data);
}

static void *listen_keys(void *arg)
{
    Display *data = (Display *)arg;
    XRecordEnableContext(data, context, on_record, NULL);   /* returns once the context is disabled */
    pthread_mutex_lock(&queue_lock);
    started = 1;   /* also when enabling failed, so the installer never waits for nothing */
    pthread_cond_signal(&started_cond);
    pthread_mutex_unlock(&queue_lock);
    XCloseDisplay(data);
    return NULL;
}

/* Called by the host: how to reach the thread that installed the hook. */
void mivezawin32_set_post(void (*post)(void)) { host_post = post; }

/* Called by the host on the hooking thread: hands the queued key events to the hook. */
int mivezawin32_deliver(void)
{
    int n = 0;
    for (;;) {
        KBDLLHOOKSTRUCT s;
        DWORD msg;
        pthread_mutex_lock(&queue_lock);
        int have = queue_len > 0;
        if (have) { s = queue[0].s; msg = queue[0].msg; memmove(queue, queue + 1, --queue_len * sizeof queue[0]); }
        pthread_mutex_unlock(&queue_lock);
        if (!have) return n;
        if (hook_proc) hook_proc(0, msg, (intptr_t)&s);   /* HC_ACTION */
        n++;
    }
}

HANDLE SetWindowsHookExA(int id, HOOKPROC proc, HANDLE module, DWORD thread)
{
    if (id != WH_KEYBOARD_LL || hook_proc) return (errno = ERROR_INVALID_PARAMETER, NULL);
    Display *data = XOpenDisplay(NULL);
    control = XOpenDisplay(NULL);
    XRecordRange *range = XRecordAllocRange();
    XRecordClientSpec clients = XRecordAllClients;
    if (data && control && range) {
        range->device_events.first = KeyPress;
        range->device_events.last = KeyRelease;
        context = XRecordCreateContext(control, 0, &clients, 1, &range, 1);
        XSync(control, False);
    }
    if (range) XFree(range);
    started = 0;
    if (!context || pthread_create(&listener, NULL, listen_keys, data) != 0) {
        if (data) XCloseDisplay(data);
        if (control) XCloseDisplay(control);
        context = 0; control = NULL;
        return (errno = ERROR_INVALID_PARAMETER, NULL);
    }
    pthread_mutex_lock(&queue_lock);
    while (!started) pthread_cond_wait(&started_cond, &queue_lock);
    pthread_mutex_unlock(&queue_lock);
    alt_held = 0;
    hook_proc = proc;
    return (HANDLE)&hook_proc;
}

BOOL UnhookWindowsHookEx(HANDLE hook)
{
    if (hook != (HANDLE)&hook_proc || !hook_proc) return FAIL(ERROR_INVALID_HANDLE);
    XRecordDisableContext(control, context);
    XFlush(control);
    pthread_join(listener, NULL);
    XRecordFreeContext(control, context);
    XCloseDisplay(control);
    context = 0; control = NULL;
    hook_proc = NULL;
    pthread_mutex_lock(&queue_lock);
    queue_len = 0;
    pthread_mutex_unlock(&queue_lock);
    return 1;
}

intptr_t CallNextHookEx(HANDLE hook, int code, uintptr_t w, intptr_t l) { return 0; }
