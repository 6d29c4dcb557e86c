/* Stand-in for the downloader program: opens the window "FLV Blaster", prints each address it
   receives by WM_COPYDATA on its own line, and ends on WM_CLOSE. */
#include <stdlib.h>
#include "window.h"

int main(void)
{
    struct sockaddr_un address;
    socklen_t length = window_address(&address, "FLV Blaster");
    int server = socket(AF_UNIX, SOCK_STREAM, 0);
    if (bind(server, (struct sockaddr *)&address, length) || listen(server, 8))
        return 1;
    for (;;) {
        int fd = accept(server, NULL, NULL);
        unsigned msg;
        intptr_t wParam, answer = 1;
        COPYDATASTRUCT data;
        /* FindWindow's probes connect and send nothing. */
        if (recv(fd, &msg, sizeof msg, MSG_WAITALL) == sizeof msg
            && recv(fd, &wParam, sizeof wParam, MSG_WAITALL) == sizeof wParam) {
            if (msg == WM_COPYDATA && recv(fd, &data, sizeof data, MSG_WAITALL) == sizeof data) {
                char *text = calloc(data.cbData + 1, 1);
                recv(fd, text, data.cbData, MSG_WAITALL);
                printf("%s\n", text);
                fflush(stdout);
                free(text);
            }
            if (msg == WM_CLOSE)
                close(server);
            write(fd, &answer, sizeof answer);
            if (msg == WM_CLOSE)
                return 0;
        }
        close(fd);
    }
}
