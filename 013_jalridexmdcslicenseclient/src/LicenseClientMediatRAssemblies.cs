/*
 * Collects the assemblies that contain the license request handlers, for MediatR registration to
 * scan. Entries repeat when handlers share an assembly.
 */
using System.Collections.Generic;
using System.Reflection;

namespace jalridex.mdcs.license.client;

public static class LicenseClientMediatRAssemblies
{
    public static readonly IReadOnlyList<Assembly> Assemblies =
    [
        typeof(GetLicenseQueryHandler).Assembly,
        typeof(OnlineActivationCommandHandler).Assembly,
        typeof(OfflineActivationCommandHandler).Assembly,
        typeof(DeactivateLicenseCommandHandler).Assembly,
        typeof(ValidateLicenseCommandHandler).Assembly
    ];
}
