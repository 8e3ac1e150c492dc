/*
 * Declares one asynchronous lookup by storage id that yields a CheckStorageResult.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
  public interface IStorageChecker
  {
    Task<CheckStorageResult> CheckStorageExistsAndIsOfTypeAmazonS3(string storageId, CancellationToken cancellationToken = default);
  }
}
