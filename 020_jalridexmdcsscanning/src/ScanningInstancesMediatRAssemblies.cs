/*
 * Lists the assemblies that MediatR scans for handlers, one entry per handler type named.
 */
using System.Reflection;

namespace jalridex.mdcs.scanning;

public static class ScanningInstancesMediatRAssemblies
{
    /// <summary>
    /// Each entry is the assembly that declares the named handler, so several entries may refer to
    /// the same assembly.
    /// </summary>
    public static readonly IReadOnlyList<Assembly> Assemblies =
        new List<Assembly>
        {
            typeof(CancelScanNotificationHandler).Assembly,
            typeof(GetEnginesFromScanInstanceQueryHandler).Assembly,
            typeof(InitiateScanCommandHandler).Assembly,
            typeof(ValidateMdCoreConnectionHandler).Assembly,
            typeof(ValidateMdCoreApikeyAndLicenseHandler).Assembly,
            typeof(ValidateMdCloudApikeyHandler).Assembly
        };
}
