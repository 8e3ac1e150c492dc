/*
 * Holds one identifier per process, a time-ordered version 7 GUID in 32-digit form without
 * hyphens, created and logged once when the class is first touched.
 */
using System.Diagnostics.CodeAnalysis;
using Serilog;

namespace jalridex.mdcs.common;

[ExcludeFromCodeCoverage(Justification = "Static process-scoped ID holder with no business logic to test.")]
public static class ServiceInstance
{
    public static readonly string Id;

    static ServiceInstance()
    {
        Id = Guid.CreateVersion7().ToString("N");
        Log.Information("({LibraryName}) Service instance ID assigned: {ServiceInstanceId}",
            LoggerName.CommonLibrary, Id);
    }
}
