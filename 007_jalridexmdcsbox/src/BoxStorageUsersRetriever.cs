/*
 * Lists the users of a configured Box storage and looks up a user's display name by ID, creating a
 * new admin client for each call. The storage source chooses one of three listing paths. A
 * configured user name means no lookup at all. A group name means filtered members of that group.
 * Neither means the admin user plus filtered enterprise users. Box request failures are logged and
 * rethrown as UnableToRetrieveUsersFromStorageException, with a message built from the storage and
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Models;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.box
{
	public sealed class BoxStorageUsersRetriever : IStorageUsersRetriever
	{
		private readonly BoxStorage _storage;

		private readonly IBoxClientFactory _boxClientFactory;

		private readonly IBoxRequestsFactory _boxRequestsFactory;

		public BoxStorageUsersRetriever(IBoxClientFactory boxClientFactory, IBoxRequestsFactory boxRequestsFactory, BoxStorage storage)
		{
			_boxClientFactory = ((boxClientFactory ?? throw new ArgumentNullException("boxClientFactory")));
			_boxRequestsFactory = ((boxRequestsFactory ?? throw new ArgumentNullException("boxRequestsFactory")));
			_storage = (storage ?? throw new ArgumentNullException("storage"));
		}

		public async Task<IEnumerable<StorageUser>> RetrieveStorageUsers(string filter, CancellationToken cancellationToken = default(CancellationToken))
		{
			cancellationToken.ThrowIfCancellationRequested();
			try
			{
				string storageGroup = _storage.Source.GroupName;
				// A storage tied to one user name returns an empty list without creating a client
				// or calling Box.
				if (!string.IsNullOrWhiteSpace(_storage.Source.UserName))
				{
					return Enumerable.Empty<StorageUser>();
				}
				IBoxClient adminClient = await _boxClientFactory.CreateAdminClient(_storage.StorageCredentials, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
				// Which path runs depends only on whether storageGroup is blank; both paths apply
				// the filter.
				IEnumerable<BoxUser> boxUsers = storageGroup.IsNullOrWhiteSpace() ? (await GetFilteredAllUsers(filter, adminClient, cancellationToken).ConfigureAwait(continueOnCapturedContext: false)) : (await GetFilteredGroupMembers(filter, adminClient, storageGroup).ConfigureAwait(continueOnCapturedContext: false));
				if (boxUsers == null)
				{
					throw new UnableToRetrieveUsersFromStorageException(GetErrorMessageForRetrieveStorageUsers(_storage, filter));
				}
				return boxUsers.ToStorageUserList();
			}
			catch (BoxSdkRequestException ex)
			{
				// The failure is logged with the storage name before being replaced by the
				// storage-level exception.
				ServiceLogger.LogException(LoggerName.BoxSdkClient, "Failed to retrieve users from Box storage (" + _storage.Name + ")", ex, LogLevel.Error);
				throw new UnableToRetrieveUsersFromStorageException(GetErrorMessageForRetrieveStorageUsers(_storage, filter));
			}
		}

		private async Task<IEnumerable<BoxUser>> GetFilteredGroupMembers(string filter, IBoxClient adminClient, string storageGroup)
		{
			List<BoxUser> boxUsers = new List<BoxUser>();
			// storageGroup is passed as the group identifier. A member is kept if its name or
			// login starts with the filter, ignoring case.
			IEnumerable<BoxUser> groupMembers = await _boxRequestsFactory.CreateBoxGroupsRequests().GetGroupMembers(adminClient, storageGroup).ConfigureAwait(continueOnCapturedContext: false);
			boxUsers.AddRange(from o in groupMembers.ToList()
				where BoxUserExtensions.UserNameStartsWithFilter(o, filter)
				select o);
			return boxUsers;
		}

		private async Task<IEnumerable<BoxUser>> GetFilteredAllUsers(string filter, IBoxClient adminClient, CancellationToken cancellationToken)
		{
			List<BoxUser> boxUsers = new List<BoxUser>();
			// The admin user is checked against the filter separately and placed first, ahead of
			// up to MaxUsersRetrieved filtered enterprise users.
			BoxUser currentBoxUser = await _boxRequestsFactory.CreateBoxUsersRequests().GetCurrentBoxUser(adminClient, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			// An empty filter matches every user, because every string starts with the empty
			// string.
			if (BoxUserExtensions.UserNameStartsWithFilter(currentBoxUser, filter))
			{
				boxUsers.Add(currentBoxUser);
			}
			boxUsers.AddRange(await _boxRequestsFactory.CreateBoxUsersRequests().GetFilteredEnterpriseUsers(adminClient, filter, (uint)StorageUserRetrieverOptions.MaxUsersRetrieved, cancellationToken).ConfigureAwait(continueOnCapturedContext: false));
			return boxUsers;
		}

		public async Task<string> RetrieveStorageUserNameById(string userId, CancellationToken cancellationToken = default(CancellationToken))
		{
			cancellationToken.ThrowIfCancellationRequested();
			try
			{
				IBoxClient adminClient = await _boxClientFactory.CreateAdminClient(_storage.StorageCredentials, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
				BoxUser boxUser = await _boxRequestsFactory.CreateBoxUsersRequests().GetBoxUserById(adminClient, userId, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
				// A lookup that returns null is reported with the same exception type as a failed
				// lookup.
				return boxUser?.Name ?? throw new UnableToRetrieveUsersFromStorageException("User (" + userId + ") cannot be retrieved");
			}
			catch (BoxSdkRequestException exception)
			{
				string errorMessage = "User (" + userId + ") cannot be retrieved.";
				ServiceLogger.LogException(LoggerName.BoxSdkClient, errorMessage, exception, LogLevel.Error);
				// The SDK message is appended to the text: for user 42 and SDK message M it reads
				// "User (42) cannot be retrieved.: M".
				throw new UnableToRetrieveUsersFromStorageException(errorMessage + ": " + exception.Message);
			}
		}

		private static string GetErrorMessageForRetrieveStorageUsers(BoxStorage storage, string filter)
		{
			// A group name takes priority: when one is set, the message names the group and filter
			// whatever the user name is.
			if (!storage.Source.GroupName.IsNullOrWhiteSpace())
			{
				return "Group members cannot be retrieved " + $"for filter {filter} in storage {storage.Name} group {storage.Source.GroupName}";
			}
			if (storage.Source.UserName.IsNullOrWhiteSpace())
			{
				return "Users cannot be retrieved for storage " + storage.Name;
			}
			return "Users cannot be retrieved for filter " + filter + " in storage " + storage.Name;
		}
	}
}
