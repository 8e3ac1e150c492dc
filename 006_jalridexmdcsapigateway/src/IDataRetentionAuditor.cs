/*
 * Logs a data retention change from the resulting UpdateRetentionConfigDto.
 */
using System.Threading.Tasks;
using System.Threading;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IDataRetentionAuditor
    {
        Task LogDataRetention(UpdateRetentionConfigDto result, CancellationToken cancellationToken = default);
    }
}
