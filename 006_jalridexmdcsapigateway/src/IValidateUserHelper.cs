/*
 * Declares user validation helpers: asynchronous checks for a taken user name or email, a common
 * password and a matching stored hash, plus synchronous creation and verification of a salted
 * hash.
 */
using jalridex.mdcs.models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
  public interface IValidateUserHelper
  {
    Task<bool> IsUserNameUsed(User user, CancellationToken cancellationToken);

    Task<bool> IsEmailUsed(string email, CancellationToken cancellationToken);

    Task<bool> IsPasswordCommon(string password, CancellationToken cancellationToken = default);

    Task<bool> DoesPasswordHashMatch(User user, string password, CancellationToken cancellationToken);

    Password CreatePasswordHash(string password);

    /// <summary>
    /// The stored hash is passed as a read-only byte collection, but the salt as an array.
    /// </summary>
    bool VerifyPasswordHash(string password, IReadOnlyCollection<byte> storedHash, byte[] storedSalt);
  }
}
