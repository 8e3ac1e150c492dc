/*
 * Carries no data of its own beyond what EventBusInternalMessage holds; sending an instance of
 * this type is the whole request.
 */
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.job.dispatcher
{
    [Serializable()]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
    public sealed class RetrieveExternalLoggersRpcEvent:EventBusInternalMessage
    {
        public RetrieveExternalLoggersRpcEvent()
        {
        }
    }
}
