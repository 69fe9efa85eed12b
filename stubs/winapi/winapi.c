/*
 * Stand-in for the Windows API (kernel32, user32, advapi32) on Linux, for tests and trial runs
 * of Garranix under Mono only; nothing here talks to Windows. Mono loads this library in place of
 * the Windows DLLs through the <dllmap> entries of GarranixClasses.dll.config and
 * GarranixTools.exe.config.
 *
 * Settings, read at each call from environment variables (default in brackets):
 *   GARRANIX_WINVER       major.minor.build of Windows                    [6.1.7601]
 *   GARRANIX_PRODUCTTYPE  VER_NT_ type: 1 workstation, 2 domain controller, 3 server  [1]
 *   GARRANIX_SUITEMASK    VER_SUITE_ bits, decimal or 0x hex              [0x100]
 *   GARRANIX_SERVICEPACK  service pack major[.minor], 0 for none          [1]
 *   GARRANIX_PRODUCTINFO  PRODUCT_ type that GetProductInfo returns       [0x30, Professional]
 *   GARRANIX_SERVERR2     GetSystemMetrics(SM_SERVERR2)                   [0]
 *   GARRANIX_ARCHITECTURE PROCESSOR_ARCHITECTURE_ value: 0 x86, 6 IA64, 9 AMD64, 12 ARM64
 *                         [this machine's]
 * The processor count is this machine's.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/utsname.h>

typedef int32_t BOOL;

typedef struct {
    int32_t dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformId;
    char szCSDVersion[128];
    uint16_t wServicePackMajor, wServicePackMinor, wSuiteMask;
    uint8_t wProductType, wReserved;
} OSVERSIONINFOEXA;

typedef struct {
    uint16_t wProcessorArchitecture, wReserved;
    uint32_t dwPageSize;
    void *lpMinimumApplicationAddress, *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors, dwProcessorType, dwAllocationGranularity;
    uint16_t wProcessorLevel, wProcessorRevision;
} SYSTEM_INFO;

static long setting(const char *name, long fallback)
{
    const char *value = getenv(name);
    return value && *value ? strtol(value, NULL, 0) : fallback;
}

BOOL GetVersionExA(OSVERSIONINFOEXA *info)
{
    int major = 6, minor = 1, build = 7601, spMajor = 1, spMinor = 0;
    const char *version = getenv("GARRANIX_WINVER");
    const char *servicePack = getenv("GARRANIX_SERVICEPACK");

    if (info->dwOSVersionInfoSize < (int32_t)sizeof(OSVERSIONINFOEXA))
        return 0;
    if (version && *version)
        sscanf(version, "%d.%d.%d", &major, &minor, &build);
    if (servicePack && *servicePack)
        sscanf(servicePack, "%d.%d", &spMajor, &spMinor);

    info->dwMajorVersion = major;
    info->dwMinorVersion = minor;
    info->dwBuildNumber = build;
    info->dwPlatformId = 2; /* VER_PLATFORM_WIN32_NT */
    info->szCSDVersion[0] = 0;
    if (spMajor > 0)
        snprintf(info->szCSDVersion, sizeof info->szCSDVersion, "Service Pack %d", spMajor);
    info->wServicePackMajor = (uint16_t)spMajor;
    info->wServicePackMinor = (uint16_t)spMinor;
    info->wSuiteMask = (uint16_t)setting("GARRANIX_SUITEMASK", 0x100);
    info->wProductType = (uint8_t)setting("GARRANIX_PRODUCTTYPE", 1);
    info->wReserved = 0;
    return 1;
}

BOOL GetVersionEx(OSVERSIONINFOEXA *info)
{
    return GetVersionExA(info);
}

BOOL GetProductInfo(int32_t osMajor, int32_t osMinor, int32_t spMajor, int32_t spMinor, uint32_t *productType)
{
    *productType = (uint32_t)setting("GARRANIX_PRODUCTINFO", 0x30);
    return 1;
}

int32_t GetSystemMetrics(int32_t index)
{
    return index == 89 /* SM_SERVERR2 */ ? (int32_t)setting("GARRANIX_SERVERR2", 0) : 0;
}

void GetNativeSystemInfo(SYSTEM_INFO *info)
{
    struct utsname name;
    memset(info, 0, sizeof *info);
    info->wProcessorArchitecture = 0xffff; /* unknown */
    if (uname(&name) == 0) {
        if (strcmp(name.machine, "x86_64") == 0)
            info->wProcessorArchitecture = 9; /* AMD64 */
        else if (strcmp(name.machine, "ia64") == 0)
            info->wProcessorArchitecture = 6;
        else if (strcmp(name.machine, "aarch64") == 0)
            info->wProcessorArchitecture = 12; /* ARM64 */
        else if (name.machine[0] == 'i' && strstr(name.machine, "86"))
            info->wProcessorArchitecture = 0; /* INTEL */
    }
    info->wProcessorArchitecture = (uint16_t)setting("GARRANIX_ARCHITECTURE", info->wProcessorArchitecture);
    info->dwPageSize = (uint32_t)sysconf(_SC_PAGESIZE);
    info->dwNumberOfProcessors = (uint32_t)sysconf(_SC_NPROCESSORS_ONLN);
    info->dwAllocationGranularity = 65536;
}

void GetSystemInfo(SYSTEM_INFO *info)
{
    GetNativeSystemInfo(info);
}

BOOL IsWow64Process(void *process, BOOL *wow64)
{
    *wow64 = 0;
    return 1;
}
