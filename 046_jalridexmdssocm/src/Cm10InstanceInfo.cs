/*
 * Instance description holding ids, IP, version, platform and a timestamp kept as a plain string,
 * plus nested system info. Cm10SystemInfo groups host name, domain, OS name and version, and
 * sequences of CPUs (model and integer speed) and network interfaces (name, address, MAC). Every
 * member is optional, so readers must handle null at each level.
 */
namespace jalridex.mdss.ocm;

public sealed class Cm10InstanceInfo
{
    public string? InstanceId { get; init; }

    public string? DeploymentId { get; init; }

    public string? Ip { get; init; }

    public string? Version { get; init; }

    public string? Platform { get; init; }

    public Cm10SystemInfo? SystemInfo { get; init; }

    public string? Timestamp { get; init; }
}

public sealed class Cm10SystemInfo
{
    public string? Hostname { get; init; }

    public string? Domain { get; init; }

    public Cm10OsInfo? Os { get; init; }

    public IEnumerable<Cm10CpuInfo>? Cpus { get; init; }

    public IEnumerable<Cm10NetworkInterface>? NetworkInterfaces { get; init; }
}

public sealed class Cm10OsInfo
{
    public string? Name { get; init; }

    public string? Version { get; init; }
}

public sealed class Cm10CpuInfo
{
    public string? Model { get; init; }

    public int Speed { get; init; }
}

public sealed class Cm10NetworkInterface
{
    public string? Name { get; init; }

    public string? Address { get; init; }

    public string? MacAddress { get; init; }
}
