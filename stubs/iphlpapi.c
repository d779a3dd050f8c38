/*
 * Stand-in for Windows' iphlpapi.dll: GetExtendedTcpTable for AF_INET and
 * TCP_TABLE_OWNER_PID_ALL, the one call PortHelper makes. The table is read from
 * /proc/net/tcp, and each row's owning pid is found through the socket inodes under
 * /proc/<pid>/fd. Layout as PortHelper reads it: the entry count, then rows of state, local
 * address, local port, remote address, remote port and pid, addresses and ports in network
 * order (ports in the low 16 bits).
 */
#include <arpa/inet.h>
#include <ctype.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define NO_ERROR 0
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_PARAMETER 87
#define AF_INET_WIN 2
#define TCP_TABLE_OWNER_PID_ALL 5

typedef struct
{
    uint32_t state, localAddr, localPort, remoteAddr, remotePort;
    int32_t owningPid;
} tcp_row;

/* Linux's TCP states (index) as MIB_TCP_STATE values. */
static const uint32_t mib_state[] = {0, 5, 3, 4, 6, 7, 11, 1, 8, 10, 2, 9};

static int read_rows(tcp_row **rows, unsigned long **inodes)
{
    FILE *f = fopen("/proc/net/tcp", "r");
    char line[512];
    int n = 0, cap = 0;
    *rows = NULL;
    *inodes = NULL;
    if (!f)
        return 0;
    fgets(line, sizeof line, f); /* header */
    while (fgets(line, sizeof line, f))
    {
        unsigned la, lp, ra, rp, st;
        unsigned long inode;
        if (sscanf(line, " %*d: %x:%x %x:%x %x %*x:%*x %*x:%*x %*x %*u %*u %lu",
                   &la, &lp, &ra, &rp, &st, &inode) != 6)
            continue;
        if (n == cap)
        {
            cap = cap ? cap * 2 : 64;
            *rows = realloc(*rows, cap * sizeof(tcp_row));
            *inodes = realloc(*inodes, cap * sizeof(unsigned long));
        }
        tcp_row *r = &(*rows)[n];
        r->state = st < sizeof mib_state / sizeof mib_state[0] ? mib_state[st] : 0;
        r->localAddr = la;
        r->localPort = htons((uint16_t)lp);
        r->remoteAddr = ra;
        r->remotePort = htons((uint16_t)rp);
        r->owningPid = 0;
        (*inodes)[n++] = inode;
    }
    fclose(f);
    return n;
}

static void find_pids(tcp_row *rows, unsigned long *inodes, int n)
{
    DIR *proc = opendir("/proc");
    struct dirent *p;
    if (!proc)
        return;
    while ((p = readdir(proc)))
    {
        if (!isdigit((unsigned char)p->d_name[0]))
            continue;
        char path[600], link[64];
        snprintf(path, sizeof path, "/proc/%s/fd", p->d_name);
        DIR *fds = opendir(path);
        struct dirent *fd;
        if (!fds)
            continue;
        while ((fd = readdir(fds)))
        {
            unsigned long inode;
            snprintf(path, sizeof path, "/proc/%s/fd/%s", p->d_name, fd->d_name);
            ssize_t len = readlink(path, link, sizeof link - 1);
            if (len <= 0)
                continue;
            link[len] = 0;
            if (sscanf(link, "socket:[%lu]", &inode) != 1)
                continue;
            for (int i = 0; i < n; i++)
                if (inodes[i] == inode && inode != 0)
                    rows[i].owningPid = atoi(p->d_name);
        }
        closedir(fds);
    }
    closedir(proc);
}

uint32_t GetExtendedTcpTable(void *table, int32_t *size, int32_t order, int32_t af,
                             int32_t tableClass, int32_t reserved)
{
    tcp_row *rows;
    unsigned long *inodes;
    (void)order;
    (void)reserved;
    if (af != AF_INET_WIN || tableClass != TCP_TABLE_OWNER_PID_ALL)
        return ERROR_INVALID_PARAMETER;
    int n = read_rows(&rows, &inodes);
    int32_t need = (int32_t)(sizeof(uint32_t) + n * sizeof(tcp_row));
    if (table == NULL || *size < need)
    {
        *size = need;
        free(rows);
        free(inodes);
        return ERROR_INSUFFICIENT_BUFFER;
    }
    find_pids(rows, inodes, n);
    *(uint32_t *)table = (uint32_t)n;
    memcpy((char *)table + sizeof(uint32_t), rows, n * sizeof(tcp_row));
    *size = need;
    free(rows);
    free(inodes);
    return NO_ERROR;
}
