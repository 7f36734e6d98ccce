/* Stand-in for the Windows kernel32.dll GetDiskFreeSpaceEx call of the Explorer DOI.
 * It reads the free and total space of the file system that holds the directory (statvfs). */
#include <stdint.h>
#include <sys/statvfs.h>

int GetDiskFreeSpaceEx(const char *directory, uint64_t *freeBytesAvailable, uint64_t *totalBytes, uint64_t *totalFreeBytes)
{
    struct statvfs fs;
    if (!directory || statvfs(directory, &fs) != 0) return 0;
    if (freeBytesAvailable) *freeBytesAvailable = (uint64_t)fs.f_bavail * fs.f_frsize;
    if (totalBytes) *totalBytes = (uint64_t)fs.f_blocks * fs.f_frsize;
    if (totalFreeBytes) *totalFreeBytes = (uint64_t)fs.f_bfree * fs.f_frsize;
    return 1;
}
