/*
 * Gives the internal home directory per platform: the Linux path on Linux, the Windows constant
 * elsewhere.
 */
namespace jalridex.mdcs.common;

public static class NfsServiceConfigs
{
    
    private const string InternalHomeDirLinux = "/opt/mdss/nfs/";
    private const string InternalHomeDirWindows = "";

    public static string InternalHomeDir => RuntimeInfo.IsLinuxPlatform ? InternalHomeDirLinux : InternalHomeDirWindows;

  
}
