/*
 * Stand-in for Windows' User32.dll under Mono: the three calls of ClipboardWatchDog. It keeps the
 * chain of clipboard viewers; there is no window system behind it, so it tells no window of a
 * clipboard change and SendMessage delivers nothing (to no next viewer, 0, it does nothing).
 * Built by OSD.csproj with gcc into libuser32.so, mapped for OSD.exe by the dllmap in App.config.
 */
#include <stdint.h>

static intptr_t first_viewer = 0;

/* Puts the window at the head of the chain and returns the viewer that was there. */
int SetClipboardViewer(int window)
{
    int next = (int)first_viewer;
    first_viewer = window;
    return next;
}

/* Takes the window out of the chain when it is the head; the rest hand on WM_CHANGECBCHAIN. */
int ChangeClipboardChain(intptr_t remove, intptr_t next)
{
    if (first_viewer == remove)
        first_viewer = next;
    return 1;
}

int SendMessage(intptr_t window, int message, intptr_t wparam, intptr_t lparam)
{
    return 0;
}
