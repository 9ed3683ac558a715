/*
 * Stand-in for the three functions of Windows' user32.dll that BRAVEDORMailMerger calls.
 * Mono has no user32: the program's App.config maps user32.dll to this library (libuser32.so),
 * built beside the program by its project file. There is no Word window class on this machine,
 * so no window is found, and there is no window to bring forward or to re-parent.
 */

/* Finds a top-level window by class and title: there are none here, so 0. */
void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
    return 0;
}

/* Brings a window to the front: nothing to do; reports that nothing was done. */
int SetForegroundWindow(void *hWnd)
{
    return 0;
}

/* Gives a window a new parent: nothing to do; reports no previous parent. */
void *SetParent(void *hWndChild, void *hWndNewParent)
{
    return 0;
}
