/* Stand-in for Windows: the user32 and dwmapi window functions MiveZa calls (foreground
   window, window rectangle, PrintWindow), answered from the X server. Loaded by Mono in place
   of the Windows DLLs (see MiveZa.exe.config). Under Mono a Form's Handle is its X client
   window, a child of the top-level X window that carries WM_PROTOCOLS. */
#include <dlfcn.h>
#include <pthread.h>
#include <stdlib.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include "win32.h"

typedef struct { int32_t left, top, right, bottom; } RECT;

static Display *dpy;
static pthread_mutex_t dpy_lock = PTHREAD_MUTEX_INITIALIZER;

static Display *display(void)
{
    if (!dpy) dpy = XOpenDisplay(NULL);
    return dpy;
}

static int ignore_errors(Display *d, XErrorEvent *e) { return 0; }

static int is_toplevel(Display *d, Window w)
{
    Atom *p = NULL;
    int n = 0;
    if (!XGetWMProtocols(d, w, &p, &n)) return 0;
    XFree(p);
    return 1;
}

static Window parent_of(Display *d, Window w)
{
    Window root, parent = 0, *children = NULL;
    unsigned n;
    if (XQueryTree(d, w, &root, &parent, &children, &n) && children) XFree(children);
    return parent;
}

/* The top-level window of a Form's client window; other windows stand for themselves. */
static Window outer(Display *d, Window w)
{
    Window p = parent_of(d, w);
    return p && is_toplevel(d, p) ? p : w;
}

HANDLE GetForegroundWindow(void)
{
    Window found = 0;
    pthread_mutex_lock(&dpy_lock);
    Display *d = display();
    if (d) {
        XErrorHandler old = XSetErrorHandler(ignore_errors);
        Window w, root = DefaultRootWindow(d), child = 0, top = 0;
        int revert, x, y;
        unsigned mask;
        XGetInputFocus(d, &w, &revert);
        /* PointerRoot: the keyboard follows the pointer, to the top-level window under it. */
        if (w == PointerRoot && XQueryPointer(d, root, &root, &child, &x, &y, &x, &y, &mask)) w = child;
        for (; w && w != PointerRoot && w != root; w = parent_of(d, w))
            if (is_toplevel(d, w)) top = w;
        if (top) {
            Window r, p, *children = NULL;
            unsigned n;
            if (XQueryTree(d, top, &r, &p, &children, &n) && n > 0) found = children[0];
            if (children) XFree(children);
        }
        XSync(d, False);
        XSetErrorHandler(old);
    }
    pthread_mutex_unlock(&dpy_lock);
    return (HANDLE)(uintptr_t)found;
}

BOOL GetWindowRect(HANDLE hwnd, RECT *r)
{
    BOOL ok = 0;
    pthread_mutex_lock(&dpy_lock);
    Display *d = display();
    XWindowAttributes a;
    Window w, child;
    int x, y;
    if (d) {
        XErrorHandler old = XSetErrorHandler(ignore_errors);
        w = outer(d, (Window)(uintptr_t)hwnd);
        if (XGetWindowAttributes(d, w, &a) && XTranslateCoordinates(d, w, a.root, 0, 0, &x, &y, &child)) {
            r->left = x; r->top = y; r->right = x + a.width; r->bottom = y + a.height;
            ok = 1;
        }
        XSync(d, False);
        XSetErrorHandler(old);
    }
    pthread_mutex_unlock(&dpy_lock);
    return ok ? 1 : FAIL(ERROR_INVALID_HANDLE);
}

/* No desktop window manager composes the frame here: the attribute is not available
   (E_INVALIDARG), so callers keep the window rectangle. */
int32_t DwmGetWindowAttribute(HANDLE hwnd, DWORD attribute, void *value, DWORD size)
{
    return (int32_t)0x80070057;
}

/* The HDC that Mono's Graphics.GetHdc hands out is libgdiplus' graphics object, so the window's
   pixels are drawn into it with GDI+ flat calls. While the HDC is out the graphics refuses to
   draw (ObjectBusy), so it is released around the drawing and taken again for the caller. */
typedef int (*CreateBitmapFn)(int, int, int, int, void *, void **);
typedef int (*DrawImageFn)(void *, void *, int, int);
typedef int (*DisposeImageFn)(void *);
typedef int (*DcFn)(void *, void *);

BOOL PrintWindow(HANDLE hwnd, HANDLE hdc, DWORD flags)
{
    void *gdip = dlopen("libgdiplus.so.0", RTLD_NOW | RTLD_NOLOAD);
    if (!gdip) gdip = dlopen("libgdiplus.so", RTLD_NOW | RTLD_NOLOAD);
    CreateBitmapFn create = gdip ? (CreateBitmapFn)dlsym(gdip, "GdipCreateBitmapFromScan0") : NULL;
    DrawImageFn draw = gdip ? (DrawImageFn)dlsym(gdip, "GdipDrawImageI") : NULL;
    DisposeImageFn dispose = gdip ? (DisposeImageFn)dlsym(gdip, "GdipDisposeImage") : NULL;
    DcFn release_dc = gdip ? (DcFn)dlsym(gdip, "GdipReleaseDC") : NULL, get_dc = gdip ? (DcFn)dlsym(gdip, "GdipGetDC") : NULL;
    if (!create || !draw || !dispose || !release_dc || !get_dc) return FAIL(ERROR_INVALID_HANDLE);

    BOOL ok = 0;
    pthread_mutex_lock(&dpy_lock);
    Display *d = display();
    if (d) {
        XErrorHandler old = XSetErrorHandler(ignore_errors);
        Window w = outer(d, (Window)(uintptr_t)hwnd);
        XWindowAttributes a;
        XImage *img = XGetWindowAttributes(d, w, &a) ? XGetImage(d, w, 0, 0, a.width, a.height, AllPlanes, ZPixmap) : NULL;
        if (img && img->bits_per_pixel == 32) {
            void *bmp = NULL;
            /* Blue, green, red and a byte X leaves unset, which GDI+ reads as alpha: made opaque. */
            for (int y = 0; y < img->height; y++)
                for (int x = 0; x < img->width; x++) img->data[y * img->bytes_per_line + x * 4 + 3] = (char)0xFF;
            if (create(img->width, img->height, img->bytes_per_line, 0x26200A, img->data, &bmp) == 0) {   /* 32bppARGB */
                void *again;
                release_dc(hdc, hdc);
                ok = draw(hdc, bmp, 0, 0) == 0;
                get_dc(hdc, &again);
                dispose(bmp);
            }
        }
        if (img) XDestroyImage(img);
        XSync(d, False);
        XSetErrorHandler(old);
    }
    pthread_mutex_unlock(&dpy_lock);
    dlclose(gdip);
    return ok ? 1 : FAIL(ERROR_INVALID_HANDLE);
}
