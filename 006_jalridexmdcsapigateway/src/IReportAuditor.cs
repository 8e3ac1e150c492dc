/*
 * Logs report removal from the delete-scans command response.
 */
using System.Threading.Tasks;
using System.Threading;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IReportAuditor
    {
        Task LogRemoveReport(DeleteScansCommandResponse deleteScansCommandResponse, CancellationToken cancellationToken = default);
    }
}
