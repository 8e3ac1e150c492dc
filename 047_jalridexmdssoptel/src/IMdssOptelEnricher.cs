using System.Diagnostics;

namespace jalridex.mdss.optel;

/// <summary>
/// Interface for enriching telemetry data with the global configuration.
/// </summary>
internal interface IMdssOptelEnricher
{
    /// <summary>
    /// The activity is a reference type, so tags added to it stay on the caller's span.
    /// </summary>
    void Enrich(Activity activity);
    /// <summary>
    /// TagList is a struct, so it is passed by ref. Without ref, tags added here would land on a
    /// copy and be lost to the caller.
    /// </summary>
    void Enrich(ref TagList tagList);
}
