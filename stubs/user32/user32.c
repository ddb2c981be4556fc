/* Stand-in for Windows' user32 (system menu, foreground window), which isn't here: built into the
 * program's output folder as libuser32.so; each call answers success and does nothing else. */
static int menu;

void *GetSystemMenu(void *hWnd, int bRevert) { return &menu; }

int InsertMenu(void *hMenu, int uPosition, unsigned int uFlags, int uIDNewItem, const char *lpNewItem) { return 1; }

int SetForegroundWindow(void *hWnd) { return 1; }
