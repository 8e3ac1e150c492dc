/*
 * General settings holding four integer interval values; Interval may be null, and each value
 * defaults to zero.
 */
namespace jalridex.mdss.ocm;

public sealed class Cm10GeneralConfig
{
    public Cm10GeneralConfigInterval? Interval { get; init; }
}

public sealed class Cm10GeneralConfigInterval
{
    public int FetchConfig { get; init; }

    public int Heartbeat { get; init; }

    public int ReportRetry { get; init; }

    public int ReportThreshold { get; init; }
}
