/* Stand-in for the Windows user32.dll functions that 005 WindowApi calls (RegisterWindowMessage,
 * PostMessage, ShowWindow, SetForegroundWindow) and 023 ListViewSorter calls (SendMessage), which
 * Mono on Linux does not have. Built with gcc by 023's csproj as libuser32stub.so, copied next to
 * every program that uses 023, and mapped by a <dllmap> in 005's App.config and 023's dll config.
 * Mono's list view draws its own header, which has no native window: SendMessage answers 0, so the
 * header's sort arrows are not drawn while the sort itself runs.
 * Registered messages are a stable hash of the name in the range 0xC000-0xFFFF, so every process
 * gets the same number. PostMessage sends an X11 ClientMessage of Mono WinForms' own
 * "_SWF_PostMessageAtom" type, which Mono's X11 driver hands to the window's WndProc; a post to
 * HWND_BROADCAST (0xffff) goes to every window near the top of the X window tree, so a second
 * start can signal the first. ShowWindow/SetForegroundWindow map, raise and focus the top-level X
 * window of the given handle. Xlib is loaded with dlopen, so no X headers are needed to build. */
#include <dlfcn.h>
#include <stddef.h>

typedef unsigned long XID;
typedef void Display;
typedef struct {
    int type; unsigned long serial; int send_event; Display *display; XID window; XID message_type;
    int format; long l[5];
} XClientMessageEvent;
typedef union { XClientMessageEvent c; long pad[24]; } XEvent;
typedef int (*ErrHandler)(Display *, void *);

static struct {
    void *lib;
    Display *(*OpenDisplay)(const char *);
    int (*CloseDisplay)(Display *);
    XID (*InternAtom)(Display *, const char *, int);
    XID (*DefaultRootWindow)(Display *);
    int (*QueryTree)(Display *, XID, XID *, XID *, XID **, unsigned int *);
    int (*Free)(void *);
    int (*SendEvent)(Display *, XID, int, long, XEvent *);
    int (*MapRaised)(Display *, XID);
    int (*RaiseWindow)(Display *, XID);
    int (*SetInputFocus)(Display *, XID, int, unsigned long);
    int (*Sync)(Display *, int);
    ErrHandler (*SetErrorHandler)(ErrHandler);
} X;

static int IgnoreError(Display *d, void *e) { return 0; }

static Display *Open(void)
{
    if (!X.lib) {
        X.lib = dlopen("libX11.so.6", RTLD_NOW | RTLD_GLOBAL);
        if (!X.lib) return NULL;
        X.OpenDisplay = dlsym(X.lib, "XOpenDisplay");
        X.CloseDisplay = dlsym(X.lib, "XCloseDisplay");
        X.InternAtom = dlsym(X.lib, "XInternAtom");
        X.DefaultRootWindow = dlsym(X.lib, "XDefaultRootWindow");
        X.QueryTree = dlsym(X.lib, "XQueryTree");
        X.Free = dlsym(X.lib, "XFree");
        X.SendEvent = dlsym(X.lib, "XSendEvent");
        X.MapRaised = dlsym(X.lib, "XMapRaised");
        X.RaiseWindow = dlsym(X.lib, "XRaiseWindow");
        X.SetInputFocus = dlsym(X.lib, "XSetInputFocus");
        X.Sync = dlsym(X.lib, "XSync");
        X.SetErrorHandler = dlsym(X.lib, "XSetErrorHandler");
    }
    return X.OpenDisplay ? X.OpenDisplay(NULL) : NULL;
}

/* Runs op on a fresh display connection; X errors (e.g. a window that is gone) are ignored. */
static int WithDisplay(void (*op)(Display *, XID, long *), XID w, long *args)
{
    Display *d = Open();
    if (!d) return 0;
    ErrHandler old = X.SetErrorHandler(IgnoreError);
    op(d, w, args);
    X.Sync(d, 0);
    X.SetErrorHandler(old);
    X.CloseDisplay(d);
    return 1;
}

static void Post(Display *d, XID w, long *args)
{
    XEvent ev = {0};
    ev.c.type = 33; /* ClientMessage */
    ev.c.display = d;
    ev.c.window = w;
    ev.c.message_type = X.InternAtom(d, "_SWF_PostMessageAtom", 0);
    ev.c.format = 32;
    ev.c.l[0] = (long)w; /* the handle Mono dispatches to */
    ev.c.l[1] = args[0];
    ev.c.l[2] = args[1];
    ev.c.l[3] = args[2];
    X.SendEvent(d, w, 0, 0, &ev);
}

/* Top-level windows, window-manager frames and Mono's whole/client windows lie within 3 levels. */
static void PostTree(Display *d, XID w, long *args, int depth)
{
    XID root, parent, *kids = NULL;
    unsigned int n = 0, i;
    if (depth > 0) Post(d, w, args);
    if (depth >= 3 || !X.QueryTree(d, w, &root, &parent, &kids, &n)) return;
    for (i = 0; i < n; i++) PostTree(d, kids[i], args, depth + 1);
    if (kids) X.Free(kids);
}

static void Broadcast(Display *d, XID w, long *args) { PostTree(d, X.DefaultRootWindow(d), args, 0); }

static XID TopLevel(Display *d, XID w)
{
    XID root, parent, *kids = NULL;
    unsigned int n;
    while (X.QueryTree(d, w, &root, &parent, &kids, &n)) {
        if (kids) X.Free(kids);
        kids = NULL;
        if (parent == root || parent == 0) break;
        w = parent;
    }
    return w;
}

static void Show(Display *d, XID w, long *args) { X.MapRaised(d, TopLevel(d, w)); }

static void Foreground(Display *d, XID w, long *args)
{
    X.RaiseWindow(d, TopLevel(d, w));
    X.SetInputFocus(d, w, 2 /* RevertToParent */, 0 /* CurrentTime */);
}

int RegisterWindowMessage(const char *name)
{
    unsigned int h = 2166136261u; /* FNV-1a */
    for (; name && *name; name++) h = (h ^ (unsigned char)*name) * 16777619u;
    return 0xC000 + (int)(h % 0x4000);
}

int PostMessage(void *hwnd, int msg, void *wparam, void *lparam)
{
    long args[3] = { msg, (long)wparam, (long)lparam };
    if ((long)hwnd == 0xffff) return WithDisplay(Broadcast, 0, args);
    return WithDisplay(Post, (XID)hwnd, args);
}

int ShowWindow(void *hwnd, int cmd) { return WithDisplay(Show, (XID)hwnd, NULL); }

int SetForegroundWindow(void *hwnd) { return WithDisplay(Foreground, (XID)hwnd, NULL); }

void *SendMessage(void *hwnd, unsigned int msg, void *wparam, void *lparam) { return NULL; }
