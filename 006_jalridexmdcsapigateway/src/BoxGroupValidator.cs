/*
 * Validates a Box connection that is scoped to one named group, and lists that group's members.
 * ValidateBox creates an admin client from the stored credentials, fetches group members and runs
 * a membership check for each. Nothing is caught, so any failure propagates and success means
 * every call completed. GetUsers works on a client supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
  internal sealed class BoxGroupValidator : IBoxValidatorBySource
  {
    private readonly IBoxClientFactory _boxClientFactory;
    
    private readonly IBoxRequestsFactory _boxRequestsFactory;

    private readonly BoxStorage _boxStorage;
    
    private readonly string _groupName;
    
    public BoxGroupValidator(IBoxClientFactory boxClientFactory, IBoxRequestsFactory boxRequestsFactory, BoxStorage boxStorage, string groupName)
    {
      _boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
      _boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
      _boxStorage = boxStorage ?? throw new ArgumentNullException(nameof(boxStorage));
      // Only null is rejected; an empty group name passes the constructor and goes on to
      // GetGroupMembers.
      _groupName = groupName ?? throw new ArgumentNullException(nameof(groupName));
    }

    public async Task<StorageValidationResult> ValidateBox(CancellationToken cancellationToken = default)
    {
      cancellationToken.ThrowIfCancellationRequested();
      // Unlike the enterprise validator, no item is fetched here. Validation rests on the
      // group-member lookup and the per-member checks.
      var adminClient = await _boxClientFactory.CreateAdminClient(_boxStorage.StorageCredentials, cancellationToken).ConfigureAwait(false);
      var boxItemRequests = _boxRequestsFactory.CreateBoxItemsRequests();

      var boxGroupsRequests = _boxRequestsFactory.CreateBoxGroupsRequests();
      var boxUsersRequests = _boxRequestsFactory.CreateBoxUsersRequests();
      
      // Passes 5 where GetUsers leaves that argument at its default. Only the members returned by
      // this call are checked.
      var groupMembers = await boxGroupsRequests.GetGroupMembers(adminClient, _groupName, 5, cancellationToken).ConfigureAwait(false);
      
      // Each member is checked with the shared admin client and item-request object, using the
      // token that ForEachAsync passes to the delegate.
      await groupMembers.ForEachAsync(async (user, token) =>
      {
        await boxUsersRequests.CheckUserMember(adminClient, boxItemRequests, user.Id, token).ConfigureAwait(false);
      }, cancellationToken).ConfigureAwait(false);
      return new StorageValidationResult
      {
        Result = StorageValidationResult.ResultType.Success
      };
    }

    public async Task<IEnumerable<BoxUser>> GetUsers(IBoxClient adminClient, CancellationToken cancellationToken = default)
    {
      cancellationToken.ThrowIfCancellationRequested();
      var boxGroupsRequests = _boxRequestsFactory.CreateBoxGroupsRequests();
      // Members are returned unfiltered, unlike the enterprise GetUsers, which keeps only active
      // users that have files.
      return await boxGroupsRequests.GetGroupMembers(adminClient, _groupName, cancellationToken: cancellationToken).ConfigureAwait(false);
    }
  }
}
