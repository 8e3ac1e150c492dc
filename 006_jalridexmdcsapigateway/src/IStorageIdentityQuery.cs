/*
 * Declares an asynchronous yes-or-no check of whether a storage already exists, taking no storage
 * argument.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
  public interface IStorageIdentityQuery
  {
    Task<bool> CheckStorageAlreadyExists(CancellationToken cancellationToken = default);
  }
}
