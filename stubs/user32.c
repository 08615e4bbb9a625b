/* Stand-in for Windows' user32.dll, so that TransparentWindow starts under Mono where there is no
   Windows window manager. It holds only the three functions that src/Program.cs declares, and each
   answers as success does: no extended style is read or changed and no window is moved. */
#include <stdint.h>

uint32_t GetWindowLong(void *hWnd, int nIndex)
{
    return 0;
}

int32_t SetWindowLong(void *hWnd, int nIndex, uint32_t dwNewLong)
{
    return 0;
}

/* bool is marshalled as a 4-byte BOOL. */
int32_t SetWindowPos(void *hWnd, void *hWndInsertAfter, int x, int y, int cx, int cy, uint32_t flags)
{
    return 1;
}
