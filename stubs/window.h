/* Shared by the Win32 and downloader stand-ins: a window is a process listening on an abstract
   Unix socket named after its title. */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#define WM_CLOSE 0x10
#define WM_COPYDATA 0x4A

typedef struct { intptr_t dwData; int cbData; void *lpData; } COPYDATASTRUCT;

static socklen_t window_address(struct sockaddr_un *address, const char *title)
{
    memset(address, 0, sizeof *address);
    address->sun_family = AF_UNIX;
    snprintf(address->sun_path + 1, sizeof address->sun_path - 1, "win32-window:%s", title);
    return offsetof(struct sockaddr_un, sun_path) + 1 + strlen(address->sun_path + 1);
}
