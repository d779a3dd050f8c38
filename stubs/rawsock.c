/*
 * Stand-in for Windows' receive-all raw socket (SIO_RCVALL), loaded with LD_PRELOAD.
 * RawSocket makes a raw AF_INET socket with protocol 0 and switches it to receive-all with
 * IOControl. Linux has neither, so here that socket is made as a raw TCP socket, which hands
 * over each TCP packet for the bound address with its IPv4 header, and the SIO_RCVALL ioctl
 * is accepted with 0 written to its 4-byte output. Every other call passes through.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <netinet/in.h>
#include <stdarg.h>
#include <string.h>
#include <sys/socket.h>

#define SIO_RCVALL 0x98000001u

static int is_raw(int fd)
{
    int type = 0;
    socklen_t len = sizeof type;
    return getsockopt(fd, SOL_SOCKET, SO_TYPE, &type, &len) == 0 && type == SOCK_RAW;
}

int socket(int domain, int type, int protocol)
{
    static int (*real_socket)(int, int, int);
    if (!real_socket)
        real_socket = dlsym(RTLD_NEXT, "socket");
    if (domain == AF_INET && (type & 0xf) == SOCK_RAW && protocol == 0)
        protocol = IPPROTO_TCP;
    return real_socket(domain, type, protocol);
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = dlsym(RTLD_NEXT, "ioctl");
    if ((unsigned int)request == SIO_RCVALL && is_raw(fd))
    {
        if (arg)
            memset(arg, 0, 4);
        return 0;
    }
    return real_ioctl(fd, request, arg);
}
