/* Stand-in for the Windows version: an LD_PRELOAD library that wraps uname(). When
   WINDOWS_VERSION is set (e.g. 6.2.9200) it is returned as the release, which Mono reports
   as Environment.OSVersion. Unset, uname() is left as it is. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>

int uname(struct utsname *name)
{
    int (*real_uname)(struct utsname *) = (int (*)(struct utsname *))dlsym(RTLD_NEXT, "uname");
    int result = real_uname(name);
    const char *version = getenv("WINDOWS_VERSION");
    if (result == 0 && version != NULL)
    {
        strncpy(name->release, version, sizeof name->release - 1);
        name->release[sizeof name->release - 1] = '\0';
    }
    return result;
}
