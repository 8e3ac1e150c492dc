/*
 * Reports whether the current process runs on Linux or Windows, checked again at each read.
 */
using System.Runtime.InteropServices;

namespace jalridex.mdcs.common;

public static class RuntimeInfo
{
    public static bool IsLinuxPlatform => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

    public static bool IsWindowsPlatform => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
}
