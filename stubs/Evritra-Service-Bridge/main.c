/* Stand-in for Evritra-Service-Bridge.exe, the service bridge program (the web server) that the BrariRo add-in
 * starts and stops and that the installer registers beside it. It runs until it is stopped. It is built for this
 * machine, so that the process list shows it under its own name, as Windows shows the real program. Like a
 * program without a window, it keeps none of its starter's standard streams. */
#include <unistd.h>

int main(void)
{
    close(0);
    close(1);
    close(2);
    for (;;)
        pause();
}
