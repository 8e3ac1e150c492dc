/*
 * Always reports a user count of one once cancellation is checked, without consulting any storage
 * data.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.license.service;

internal sealed class AmazonUserRetriever : IUserRetriever
{
    public Task<long> RetrieveUsersCount(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        return Task.FromResult(1L);
    }
}
