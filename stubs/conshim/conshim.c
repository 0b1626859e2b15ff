/*
 * Stand-in for the Windows console calls that DeviceHandler makes (kernel32 GetStdHandle,
 * GetConsoleMode, SetConsoleMode, GetLastError, CloseHandle; User32 PostMessage), which Mono has
 * no library for on Linux. porthole's dllmap (portholeHandlers/portholeHandlers.dll.config)
 * points those imports here. It answers as a console that supports virtual-terminal mode: the
 * standard handles keep the modes they are given. There are no windows to post messages to.
 */
#include <stdint.h>

#define STD_INPUT_HANDLE -10
#define STD_ERROR_HANDLE -12

static uint32_t modes[3];

static int slot(intptr_t handle)
{
    return (handle >= STD_ERROR_HANDLE && handle <= STD_INPUT_HANDLE) ? (int)(STD_INPUT_HANDLE - handle) : -1;
}

intptr_t GetStdHandle(int std_handle)
{
    return slot(std_handle) >= 0 ? std_handle : -1;
}

int GetConsoleMode(intptr_t handle, uint32_t *mode)
{
    int i = slot(handle);
    if (i < 0)
        return 0;
    *mode = modes[i];
    return 1;
}

int SetConsoleMode(intptr_t handle, uint32_t mode)
{
    int i = slot(handle);
    if (i < 0)
        return 0;
    modes[i] = mode;
    return 1;
}

uint32_t GetLastError(void)
{
    return 0;
}

int CloseHandle(intptr_t handle)
{
    return slot(handle) >= 0;
}

int PostMessage(intptr_t window, uint32_t message, int wparam, int lparam)
{
    return 0;
}
