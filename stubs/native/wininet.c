/* Stand-in for Windows' wininet.dll, built into libwininet.so beside the snapshot assembly (Mono loads lib<name>.so
   for a DllImport of <name>.dll), with only the function the network module calls. InternetGetConnectedState answers
   from this machine's network interfaces: connected, through a LAN, when one that is up and running and not a
   loopback has an IPv4 or IPv6 address. */
#include <ifaddrs.h>
#include <net/if.h>
#include <sys/socket.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(int *description, int reserved)
{
    struct ifaddrs *interfaces, *i;
    int connected = 0;

    if (getifaddrs(&interfaces) == 0)
    {
        for (i = interfaces; i != 0; i = i->ifa_next)
        {
            if (i->ifa_addr != 0 && (i->ifa_addr->sa_family == AF_INET || i->ifa_addr->sa_family == AF_INET6)
                && (i->ifa_flags & IFF_UP) && (i->ifa_flags & IFF_RUNNING) && !(i->ifa_flags & IFF_LOOPBACK))
            {
                connected = 1;
            }
        }

        freeifaddrs(interfaces);
    }

    *description = connected ? INTERNET_CONNECTION_LAN : 0;
    return connected;
}
