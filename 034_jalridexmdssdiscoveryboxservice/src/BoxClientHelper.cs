using Box.V2.Models;
using jalridex.mdcs.box;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.box.service;

/// <summary>
/// The helper for the box client.
/// </summary>
internal sealed class BoxClientHelper : IBoxClientHelper
{
	/// <summary>
	/// The box client factory.
	/// </summary>
	private readonly IBoxClientFactory _clientFactory;

	/// <summary>
	/// The box requests factory.
	/// </summary>
	private readonly IBoxRequestsFactory _boxRequestsFactory;

	/// <summary>
	/// Initializes a new instance of <see cref="BoxClientHelper"/>.
	/// </summary>
	/// <param name="clientFactory"></param>
	/// <param name="boxRequestsFactory"></param>
	public BoxClientHelper(
		IBoxClientFactory clientFactory,
		IBoxRequestsFactory boxRequestsFactory)
	{
		_clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
		_boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
	}
	
	/// <summary>
	/// Returns the user client and user for the provided user id.
	/// </summary>
	/// <param name="storageMessage"></param>
	/// <param name="userId"></param>
	/// <param name="cancellationToken"></param>
	/// <returns></returns>
	public async Task<(IBoxClient UserClient, BoxUser User)> GetUserClientAndUser(
		BoxStorageMessage storageMessage,
		string userId,
		CancellationToken cancellationToken = default)
	{
		// Checked before any network call, so a cancelled request creates no admin client.
		cancellationToken.ThrowIfCancellationRequested();

		// The user client is always derived from a fresh admin client built from the message
		// credentials. The user is looked up first, and its returned Id, not the raw userId, is
		// used to build the client.
		var adminClient = await _clientFactory.CreateAdminClient(storageMessage.BoxStorageCredentials, cancellationToken).ConfigureAwait(false);
		var user = await _boxRequestsFactory.CreateBoxUsersRequests().GetBoxUserById(adminClient, userId, cancellationToken).ConfigureAwait(false);
		var userClient = await _clientFactory.CreateUserClient(user.Id, adminClient, cancellationToken).ConfigureAwait(false);

		return (userClient, user);
	}

	/// <summary>
	/// Returns a new user client for the provided user id.
	/// </summary>
	/// <param name="storageMessage"></param>
	/// <param name="userId"></param>
	/// <param name="cancellationToken"></param>
	/// <returns></returns>
	public async Task<IBoxClient> RefreshUserClient(
		BoxStorageMessage storageMessage,
		string userId,
		CancellationToken cancellationToken = default)
	{
		// Unlike GetUserClientAndUser, this skips the user lookup and passes userId straight
		// through. It makes one fewer request but does not confirm that the user exists.
		cancellationToken.ThrowIfCancellationRequested();
		
		var adminClient = await _clientFactory.CreateAdminClient(storageMessage.BoxStorageCredentials, cancellationToken).ConfigureAwait(false);
		
		return await _clientFactory.CreateUserClient(userId, adminClient, cancellationToken).ConfigureAwait(false);
	}
}
