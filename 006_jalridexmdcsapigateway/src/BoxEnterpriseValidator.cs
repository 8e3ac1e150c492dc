/*
 * Validates a Box enterprise connection and lists its users for later processing. ValidateBox
 * creates an admin client from the stored credentials, fetches one item, retrieves a small set of
 * users and runs a membership check for each of them. Nothing is caught here, so a failure in
 * client creation or in any request propagates to the caller. Success therefore means that every
 * call completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
  internal sealed class BoxEnterpriseValidator : IBoxValidatorBySource
  {
    private readonly IBoxClientFactory _boxClientFactory;
    
    private readonly IBoxRequestsFactory _boxRequestsFactory;

    private readonly BoxStorage _boxStorage;
    
    public BoxEnterpriseValidator(IBoxClientFactory boxClientFactory, IBoxRequestsFactory boxRequestsFactory, BoxStorage boxStorage)
    {
      _boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
      _boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
      _boxStorage = boxStorage ?? throw new ArgumentNullException(nameof(boxStorage));
    }

    public async Task<StorageValidationResult> ValidateBox(CancellationToken cancellationToken = default)
    {
      cancellationToken.ThrowIfCancellationRequested();
      var adminClient = await _boxClientFactory.CreateAdminClient(_boxStorage.StorageCredentials, cancellationToken).ConfigureAwait(false);

      var boxUsersRequests = _boxRequestsFactory.CreateBoxUsersRequests();

      // just check that the admin client is valid
      var boxItemRequests = _boxRequestsFactory.CreateBoxItemsRequests();
      await boxItemRequests.GetBoxItemById(adminClient, "0", cancellationToken).ConfigureAwait(false);

      // Passes 5u and false where GetUsers passes 100u and true. Only the users returned by this
      // call are checked.
      var boxUsers = await boxUsersRequests.RetrieveBoxUsers(adminClient, 5u, false, cancellationToken).ConfigureAwait(false);
      
      // Every check shares the same admin client and item-request object. The token passed to each
      // delegate is the one ForEachAsync supplies.
      await boxUsers.ForEachAsync(async (user, token) =>
      {
        await boxUsersRequests.CheckUserMember(adminClient, boxItemRequests, user.Id, token).ConfigureAwait(false);
      }, cancellationToken).ConfigureAwait(false);
      return new StorageValidationResult
      {
        Result = StorageValidationResult.ResultType.Success
      };
    }

    /// <summary>
    /// Uses the admin client supplied by the caller rather than creating one through
    /// _boxClientFactory, so the caller owns that client.
    /// </summary>
    public async Task<IEnumerable<BoxUser>> GetUsers(IBoxClient adminClient, CancellationToken cancellationToken = default)
    {
      cancellationToken.ThrowIfCancellationRequested();
      var boxUsersRequests = _boxRequestsFactory.CreateBoxUsersRequests();
      var boxUsers = await boxUsersRequests.RetrieveBoxUsers(adminClient, 100u, true, cancellationToken).ConfigureAwait(false);

      // Where is deferred, so the IsUserActiveAndHasFiles filter runs each time the result is
      // enumerated.
      return boxUsers.Where(u => u.IsUserActiveAndHasFiles());
    }
  }
}
