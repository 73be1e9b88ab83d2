/* Stand-in for kernel32.dll's GetDiskFreeSpace, for running the library under Mono on Linux.
   Built into libkernel32.so by the library's build and reached through the dllmap in
   PC_CRM2_Installation.dll.config. Answers from statvfs: 512 bytes a sector, and a cluster
   is the file system's fragment size. */
#include <sys/statvfs.h>

int GetDiskFreeSpace(const char *rootPathName, int *sectorsPerCluster, int *bytesPerSector,
                     int *numberOfFreeClusters, int *totalNumberOfClusters)
{
    struct statvfs st;
    if (rootPathName == 0 || statvfs(rootPathName, &st) != 0)
        return 0;
    *bytesPerSector = 512;
    *sectorsPerCluster = (int)(st.f_frsize / 512);
    *numberOfFreeClusters = (int)st.f_bavail;
    *totalNumberOfClusters = (int)st.f_blocks;
    return 1;
}
