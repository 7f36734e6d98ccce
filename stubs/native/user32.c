/* Stand-in for the Windows user32.dll calls that the launcher and the Explorer DOI make.
 * It models a fixed set of Windows shell windows instead of a real desktop:
 *   Shell_TrayWnd > TrayNotifyWnd > SysPager > ToolbarWindow32 "Notification Area"  (taskbar)
 *   Progman > SHELLDLL_DefView > SysListView32                                     (desktop) */
#include <stdint.h>
#include <string.h>

typedef struct { intptr_t hwnd, parent; const char *cls, *title; int right, bottom; } Window;
typedef struct { int32_t left, top, right, bottom; } RECT;

static const Window windows[] = {
    { 0x10010, 0,       "Shell_TrayWnd",    "",                  1024, 40 },
    { 0x10020, 0x10010, "TrayNotifyWnd",    "",                  200,  40 },
    { 0x10030, 0x10020, "SysPager",         "",                  150,  40 },
    { 0x10040, 0x10030, "ToolbarWindow32",  "Notification Area", 150,  40 },
    { 0x20010, 0,       "Progman",          "Program Manager",   1024, 768 },
    { 0x20020, 0x20010, "SHELLDLL_DefView", "",                  1024, 768 },
    { 0x20030, 0x20020, "SysListView32",    "FolderView",        1024, 768 },
};
#define COUNT (sizeof(windows) / sizeof(windows[0]))

static const Window *find(intptr_t hwnd)
{
    for (unsigned i = 0; i < COUNT; i++)
        if (windows[i].hwnd == hwnd) return &windows[i];
    return 0;
}

/* The children of parent (0: the top-level windows) that come after childAfter, by class and title. */
intptr_t FindWindowEx(intptr_t parent, intptr_t childAfter, const char *cls, const char *title)
{
    int passed = childAfter == 0;
    for (unsigned i = 0; i < COUNT; i++) {
        const Window *w = &windows[i];
        if (w->parent != parent) continue;
        if (!passed) { passed = w->hwnd == childAfter; continue; }
        if (cls && strcmp(cls, w->cls)) continue;
        if (title && strcmp(title, w->title)) continue;
        return w->hwnd;
    }
    return 0;
}

int GetClientRect(intptr_t hwnd, RECT *rc)
{
    const Window *w = find(hwnd);
    if (!w) return 0;
    rc->left = rc->top = 0;
    rc->right = w->right;
    rc->bottom = w->bottom;
    return 1;
}

/* No window here acts on messages; the result of an unhandled message is 0. */
intptr_t SendMessage(intptr_t hwnd, unsigned msg, intptr_t wParam, intptr_t lParam)
{
    return 0;
}

int GetClassName(intptr_t hwnd, char *buf, int max)
{
    const Window *w = find(hwnd);
    if (!w || max <= 0) return 0;
    /* Like Windows, writes the name and its terminator only, never the rest of the buffer. */
    int n = (int)strlen(w->cls);
    if (n > max - 1) n = max - 1;
    memcpy(buf, w->cls, n);
    buf[n] = 0;
    return n;
}

intptr_t GetParent(intptr_t hwnd)
{
    const Window *w = find(hwnd);
    return w ? w->parent : 0;
}
