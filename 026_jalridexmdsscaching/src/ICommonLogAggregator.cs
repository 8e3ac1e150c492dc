/*
 * Declares one cancellable async yes-or-no check on a key, name and value.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.caching
{
    public interface ICommonLogAggregator
    {
        Task<bool> ShouldLog(string key, string name, string value, CancellationToken cancellationToken = default);
    }
}
