/*
 * Counts the users a Box storage covers. The stored credentials are converted to a Box credentials
 * message, and an admin client is created from it. The source settings then choose the count: a
 * configured user name gives 1, a group name gives that group's member count, and otherwise every
 * user the users request returns is counted. Box SDK request failures are rethrown as
 * UserRetrieverException carrying the storage ID.
 */
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Q = System.Linq.Enumerable;

namespace jalridex.mdcs.license.service;

internal sealed class BoxUserRetriever : IUserRetriever
{
  private readonly IBoxClientFactory _boxClientFactory;
  private readonly BoxStorage _storage;
  private readonly IBoxRequestsFactory _boxRequestsFactory;

  public BoxUserRetriever(
    IBoxClientFactory boxClientFactory,
    IBoxRequestsFactory boxRequestsFactory,
    BoxStorage storage
  )
  {
    _boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
    _boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
    _storage = storage ?? throw new ArgumentNullException(nameof(storage));
  }

  public async Task<long> RetrieveUsersCount(CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    BoxSource boxSource = _storage.Source;
    try
    {
      // Serializing and then deserializing as JSON reshapes StorageCredentials into
      // BoxCredentialsMessage. A null serialization becomes an empty string, and a null result
      // throws.
      BoxCredentialsMessage credentialsMessage = JsonParser<BoxCredentialsMessage>.Deserialize(
        JsonParser<StorageCredentials>.Serialize(_storage.StorageCredentials) ?? string.Empty
      ) ?? throw new BoxStorageCredentialsException("Storage credentials are invalid");

      // The client is created before the user-name check, so client creation failures surface even
      // when the count would be 1.
      IBoxClient adminClient = await _boxClientFactory.CreateAdminClient(
        credentialsMessage,
        cancellationToken
      ).ConfigureAwait(false);

      if (HasUserNameConfigured(boxSource))
      {
        return 1;
      }

      // An empty or whitespace group name falls back to counting all users.
      long count = boxSource.GroupName.IsNullOrWhiteSpace()
        ? await CountBoxUsers(adminClient, cancellationToken).ConfigureAwait(false)
        : await CountGroupMembers(adminClient, cancellationToken).ConfigureAwait(false);

      return count;
    }
    catch (BoxSdkRequestException err)
    {
      throw new UserRetrieverException($"Failed to retrieve Box users for storage with ID: {_storage.Id}", err);
    }
  }

  private async Task<long> CountGroupMembers(IBoxClient adminClient, CancellationToken cancellationToken)
  {
    return Q.Count(await _boxRequestsFactory
      .CreateBoxGroupsRequests()
      .GetGroupMembers(
        adminClient,
        _storage.Source.GroupName,
        null,
        cancellationToken
      ).ConfigureAwait(false));
  }

  private async Task<long> CountBoxUsers(IBoxClient adminClient, CancellationToken cancellationToken)
  {
    IBoxUsersRequests boxUsersRequests = _boxRequestsFactory.CreateBoxUsersRequests();

    return Q.Count(await boxUsersRequests.RetrieveBoxUsers(adminClient, 100, true, cancellationToken).ConfigureAwait(false));
  }

  /// <summary>
  /// A whitespace-only user name counts as not configured.
  /// </summary>
  private static bool HasUserNameConfigured(BoxSource boxSource)
  {
    return !boxSource.UserName.IsNullOrWhiteSpace();
  }
}
