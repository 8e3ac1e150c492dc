using Jalridex.Mdcs.Common;

namespace Jalridex.Mdcs.Job.Dispatcher;

/// <summary>
/// Single-run job base; AutoReset false stops repeated execution after the first run.
/// </summary>
internal abstract class OneTimeJob : Job
{
    protected override bool AutoReset => false;
}
