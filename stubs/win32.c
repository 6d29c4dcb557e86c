/* Plain stand-in for Windows' user32.dll and shell32.dll, built as libuser32.so, libUser32.so and
   libshell32.so: only the functions the add-on calls. */
#include <spawn.h>
#include "window.h"

extern char **environ;
static char titles[64][256];
static int count;
static intptr_t foreground;

static int connect_window(const char *title)
{
    struct sockaddr_un address;
    socklen_t length = window_address(&address, title);
    int fd = socket(AF_UNIX, SOCK_STREAM, 0);
    if (connect(fd, (struct sockaddr *)&address, length) == 0)
        return fd;
    close(fd);
    return -1;
}

/* A handle is the place of the window's title in titles, plus one. */
intptr_t FindWindow(const char *className, const char *title)
{
    int fd = connect_window(title), i;
    if (fd < 0)
        return 0;
    close(fd);
    for (i = 0; i < count && strcmp(titles[i], title); i++)
        ;
    if (i == count && count < 64)
        strncpy(titles[count++], title, 255);
    return i < count ? i + 1 : 0;
}

/* Sends the message and, for WM_COPYDATA, the COPYDATASTRUCT and its cbData bytes, then waits for
   the window's answer. */
intptr_t SendMessage(intptr_t hWnd, unsigned msg, intptr_t wParam, intptr_t lParam)
{
    intptr_t answer = 0;
    int fd = hWnd > 0 && hWnd <= count ? connect_window(titles[hWnd - 1]) : -1;
    if (fd < 0)
        return 0;
    write(fd, &msg, sizeof msg);
    write(fd, &wParam, sizeof wParam);
    if (msg == WM_COPYDATA) {
        COPYDATASTRUCT *data = (COPYDATASTRUCT *)lParam;
        write(fd, data, sizeof *data);
        write(fd, data->lpData, data->cbData);
    }
    recv(fd, &answer, sizeof answer, MSG_WAITALL);
    close(fd);
    return answer;
}

/* Starts the file as a program: above 32 when it started, 2 (file not found) when it could not. */
intptr_t ShellExecute(intptr_t hWnd, const char *operation, const char *file,
                      const char *parameters, const char *directory, int showCmd)
{
    pid_t pid;
    char *argv[] = { (char *)file, NULL };
    return posix_spawn(&pid, file, NULL, NULL, argv, environ) == 0 ? 42 : 2;
}

intptr_t GetForegroundWindow(void) { return foreground; }
int SetForegroundWindow(intptr_t hWnd) { foreground = hWnd; return 1; }
intptr_t GetWindowThreadProcessId(intptr_t hWnd, intptr_t processId) { return hWnd; }
intptr_t AttachThreadInput(intptr_t idAttach, intptr_t idAttachTo, int attach) { return 1; }
