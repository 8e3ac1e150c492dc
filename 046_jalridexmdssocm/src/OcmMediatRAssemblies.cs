using System.Reflection;

namespace jalridex.mdss.ocm;

/// <summary>
/// Exposes the assemblies containing MediatR handlers for MDSS.OCM module.
/// Used to register this namespace's handlers into the global mediator pipeline.
/// </summary>
public static class OcmMediatRAssemblies
{
    /// <summary>
    /// A single handler type is enough to locate the assembly; every handler in it gets registered.
    /// </summary>
    public static readonly IReadOnlyList<Assembly> Assemblies = new List<Assembly>
    {
        typeof(GetOcmQueryHandler).Assembly
    };
}
