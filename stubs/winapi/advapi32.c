/*
 * Part of the stand-in for the Windows API on Linux (see winapi.c), for tests and trial runs of
 * Garranix under Mono only; nothing here talks to Windows, checks a real password or reboots.
 * It holds the advapi32 logon and token calls of GarranixTools.exe, with the kernel32
 * CloseHandle and the user32 ExitWindowsEx that go with them.
 *
 * Settings, read at each call from environment variables (default in brackets):
 *   GARRANIX_LOGONS       file of the accounts LogonUser accepts, one a line:    [none: every
 *                         "domain\user:password" (that domain only) or            logon fails]
 *                         "user:password" (any domain); user and domain ignore case, the
 *                         password is everything after the first ':' and must match exactly;
 *                         empty lines and lines starting with '#' are skipped
 *   GARRANIX_REBOOT_FILE  file to which ExitWindowsEx appends one line per request,
 *                         "<local time> ExitWindowsEx flags=0x... reason=0x..."
 *                                                                     [/tmp/garranix-reboot.log]
 * The string calls take UTF-8, as Mono passes a CharSet.Auto string on Linux, and are found under
 * their plain names, which Mono tries first. Failures set errno, which Mono hands to
 * Marshal.GetLastWin32Error, to the Windows error code.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

typedef int32_t BOOL;

#define ERROR_ACCESS_DENIED 5
#define ERROR_NO_SUCH_PRIVILEGE 1313
#define ERROR_LOGON_FAILURE 1326
#define SE_SHUTDOWN_LUID 19

/* The handle LogonUser and OpenProcessToken give out; CloseHandle accepts any handle. */
static int token;

static int same_text(const char *a, size_t length, const char *b)
{
    return strlen(b) == length && strncasecmp(a, b, length) == 0;
}

/* Whether one line of the GARRANIX_LOGONS file names these credentials. */
static int logon_matches(char *line, const char *user, const char *domain, const char *password)
{
    char *colon = strchr(line, ':');
    char *name = line, *slash;

    line[strcspn(line, "\r\n")] = 0;
    if (!colon)
        return 0;
    slash = memchr(line, '\\', (size_t)(colon - line));
    if (slash) {
        if (!same_text(line, (size_t)(slash - line), domain ? domain : ""))
            return 0;
        name = slash + 1;
    }
    return same_text(name, (size_t)(colon - name), user) && strcmp(colon + 1, password) == 0;
}

BOOL LogonUser(const char *user, const char *domain, const char *password,
               uint32_t logonType, uint32_t logonProvider, void **phToken)
{
    const char *path = getenv("GARRANIX_LOGONS");
    char line[1024];
    FILE *file;
    int found = 0;

    *phToken = NULL;
    if (user && password && path && *path && (file = fopen(path, "r")) != NULL) {
        while (!found && fgets(line, sizeof line, file))
            found = line[0] != '#' && logon_matches(line, user, domain, password);
        fclose(file);
    }
    if (!found) {
        errno = ERROR_LOGON_FAILURE;
        return 0;
    }
    *phToken = &token;
    return 1;
}

BOOL CloseHandle(void *handle)
{
    return 1;
}

BOOL OpenProcessToken(void *process, uint32_t desiredAccess, void **phToken)
{
    *phToken = &token;
    return 1;
}

BOOL LookupPrivilegeValue(const char *systemName, const char *name, int64_t *luid)
{
    if (!name || strcasecmp(name, "SeShutdownPrivilege") != 0) {
        errno = ERROR_NO_SUCH_PRIVILEGE;
        return 0;
    }
    *luid = SE_SHUTDOWN_LUID;
    return 1;
}

BOOL AdjustTokenPrivileges(void *tokenHandle, BOOL disableAll, void *newState, uint32_t bufferLength,
                           void *previousState, uint32_t *returnLength)
{
    /* ERROR_SUCCESS: every privilege asked for was assigned. */
    errno = 0;
    return 1;
}

BOOL ExitWindowsEx(uint32_t flags, uint32_t reason)
{
    const char *path = getenv("GARRANIX_REBOOT_FILE");
    FILE *file = fopen(path && *path ? path : "/tmp/garranix-reboot.log", "a");
    char when[32];
    time_t now = time(NULL);

    if (!file) {
        errno = ERROR_ACCESS_DENIED;
        return 0;
    }
    strftime(when, sizeof when, "%Y-%m-%d %H:%M:%S", localtime(&now));
    fprintf(file, "%s ExitWindowsEx flags=0x%08x reason=0x%08x\n", when, flags, reason);
    fclose(file);
    return 1;
}
