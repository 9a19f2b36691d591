/* Stand-in for Windows' User32 window calls (Mono has no user32), non-Windows builds only: a plain
 * desktop with no native windows of its own, so lookups find nothing and window commands do nothing.
 * Built as libuser32.so (also as libUser32.so and libUSER32.DLL.so, the names Mono looks for as WindowOps spells it). */
#include <stddef.h>
#include <stdint.h>

typedef int (*EnumWindowsProc)(intptr_t hwnd, int lparam);

intptr_t FindWindow(const char *class_name, const char *window_name) { return 0; }
int SetForegroundWindow(intptr_t hwnd) { return 0; }
int ShowWindowAsync(intptr_t hwnd, int cmd) { return 0; }
unsigned int GetWindowThreadProcessId(intptr_t hwnd, unsigned int *pid) { if (pid) *pid = 0; return 0; }
int EnumWindows(EnumWindowsProc callback, int lparam) { return 1; }
int GetWindowText(intptr_t hwnd, char *text, int max) { if (text && max > 0) text[0] = 0; return 0; }
int GetWindowTextLength(intptr_t hwnd) { return 0; }
int IsWindowVisible(intptr_t hwnd) { return 0; }
intptr_t GetShellWindow(void) { return 0; }
int GetWindowPlacement(intptr_t hwnd, void *placement) { return 0; }
