/*
 * Stand-in for Windows' kernel32.dll: GetTickCount, the one call PortHelper makes,
 * as milliseconds since boot.
 */
#include <stdint.h>
#include <time.h>

uint32_t GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_BOOTTIME, &ts);
    return (uint32_t)(ts.tv_sec * 1000u + ts.tv_nsec / 1000000);
}
