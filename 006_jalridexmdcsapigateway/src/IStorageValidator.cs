/*
 * Declares an asynchronous test of a storage that reports a StorageValidationResult.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
  public interface IStorageValidator
  {
    Task<StorageValidationResult> TestIfStorageIsValid(CancellationToken cancellationToken = default);
  }
}
