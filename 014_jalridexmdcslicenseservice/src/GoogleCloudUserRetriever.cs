/*
 * Reports a fixed count of one user, unless cancellation was already requested.
 */
namespace jalridex.mdcs.license.service;

internal sealed class GoogleCloudUserRetriever : IUserRetriever
{
  public Task<long> RetrieveUsersCount(CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    return Task.FromResult<long>(1);
  }
}
