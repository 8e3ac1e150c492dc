/*
 * Logs a file tagging change from an UpdateScanConfigDto.
 */
using System.Threading.Tasks;
using System.Threading;

namespace jalridex.mdcs.api.gateway
{
    public interface IFileTaggingAuditor
    {
        Task LogFileTagging(UpdateScanConfigDto result, CancellationToken cancellationToken = default);
    }
}
