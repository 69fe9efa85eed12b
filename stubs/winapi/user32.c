/*
 * Part of the Windows API stand-in for tests and trial runs of Garranix under Mono only: the
 * user32 functions that GarranixTools.exe calls itself (SingleInstance, WinApi). Mono's own
 * Windows Forms does not go through user32, so only the program's P/Invokes land here. There
 * are no other windows and no other copies of the program to talk to, so messages go nowhere.
 */
#include <stdint.h>
#include <string.h>
#include <strings.h>

typedef int32_t BOOL;

#define MESSAGE_FIRST 0xC000 /* first id that RegisterWindowMessage hands out */
#define MESSAGE_COUNT 64
#define MESSAGE_NAME 256

static char messageNames[MESSAGE_COUNT][MESSAGE_NAME];
static int messageCount;

/* The same name gives the same id for the life of the process, as on Windows (where the case of
 * the name does not matter either); 0 when the name is missing, too long or the table is full. */
uint32_t RegisterWindowMessageA(const char *name)
{
    int i;

    if (!name || !*name || strlen(name) >= MESSAGE_NAME)
        return 0;
    for (i = 0; i < messageCount; i++)
        if (strcasecmp(messageNames[i], name) == 0)
            return MESSAGE_FIRST + i;
    if (messageCount == MESSAGE_COUNT)
        return 0;
    strcpy(messageNames[messageCount], name);
    return MESSAGE_FIRST + messageCount++;
}

uint32_t RegisterWindowMessage(const char *name)
{
    return RegisterWindowMessageA(name);
}

/* Accepted and dropped: nothing else listens, HWND_BROADCAST included. */
BOOL PostMessageA(void *window, uint32_t message, uintptr_t wParam, intptr_t lParam)
{
    return 1;
}

BOOL PostMessage(void *window, uint32_t message, uintptr_t wParam, intptr_t lParam)
{
    return PostMessageA(window, message, wParam, lParam);
}

BOOL ShowWindow(void *window, int32_t command)
{
    return 1;
}

BOOL SetForegroundWindow(void *window)
{
    return 1;
}
