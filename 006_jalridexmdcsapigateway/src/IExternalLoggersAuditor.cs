/*
 * Logs an external logger change, taking the command response and which operation type was
 * performed.
 */
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IExternalLoggersAuditor
    {
       Task LogExternalLoggerModified(ModifyExternalLoggerCommandResponse response, ExternalLoggerOperationType operation, CancellationToken cancellationToken = default);
    }
}
