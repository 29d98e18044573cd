/* Stand-in for the installed WatchFolder program, which is not part of this repo: it only runs until it
   is killed. Built as a native WatchFolder.exe, since Mono names every managed process "mono-sgen".
   Like the windowed program it stands for, it keeps no console: its standard streams are closed. */
#include <unistd.h>

int main(void)
{
    close(0);
    close(1);
    close(2);
    for (;;)
        pause();
}
