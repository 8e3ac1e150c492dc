/*
 * Walks the Box folders of selected users and feeds each page of items to a discovery worker.
 * Users come from the configured group if one is set, otherwise from a user name and id filter.
 * Users are crawled in parallel up to the configured degree. For each user, a user client built
 * from the admin client resolves the configured folder, or the root "0" when no path is set, then
 * pages recursively through every subfolder. Each page is wrapped in a processor input matching
 * the scan type and queued on the worker, which is stopped after all users finish.
 */
using Box.V2.Exceptions;
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

internal sealed class BoxCrawler : IBoxCrawler
{
	private const int DiscoveryPageSize = 1000;

	private readonly IBoxClientFactory _boxClientFactory;

	private readonly IBoxRequestsFactory _boxRequestsFactory;

	private readonly BoxStorage _boxStorage;

	/// <summary>
	/// Only these fields are requested for each item, so other BoxItem properties are left unfilled
	/// in the returned pages.
	/// </summary>
	private readonly IEnumerable<string> _boxItemRequestFields = new string[9] { "sha1", "name", "path_collection", "size", "created_at", "modified_at", "parent", "owned_by", "is_externally_owned" };

	/// <summary>
	/// Used only for NewFiles scans, where it is handed to every BoxRtpDiscoveryProcessorInput.
	/// </summary>
	public ILogAggregator LogAggregator { get; init; }

	public BoxCrawler(IBoxRequestsFactory boxRequestsFactory, IBoxClientFactory boxClientFactory, BoxStorage boxStorage)
	{
		_boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException("boxRequestsFactory");
		_boxClientFactory = boxClientFactory ?? throw new ArgumentNullException("boxClientFactory");
		_boxStorage = boxStorage ?? throw new ArgumentNullException("boxStorage");
	}

	public async Task Crawl(Scan scan, IStorageDiscoveryWorker storageDiscoveryWorker, CancellationToken cancellationToken = default(CancellationToken))
	{
		cancellationToken.ThrowIfCancellationRequested();
		IBoxItemsRequests boxItemsRequests = _boxRequestsFactory.CreateBoxItemsRequests();
		IBoxClient adminClient = await _boxClientFactory.CreateAdminClient(_boxStorage.StorageCredentials, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		IEnumerable<BoxUser> users = await GetFilteredBoxUsers(adminClient, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		// The worker starts only after the user query succeeds. StopWork below is reached only if
		// no user task throws.
		storageDiscoveryWorker.Start(cancellationToken);
		await users.WhenAllThrottled(async delegate(BoxUser user)
		{
			cancellationToken.ThrowIfCancellationRequested();
			try
			{
				IBoxClient userClient = await _boxClientFactory.CreateUserClient(user.Id, adminClient, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
				string configuredFolderId = await GetConfiguredFolderId(userClient, boxItemsRequests, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
				// A missing folder fails that user's task with StorageDiscoveryException, which
				// the catch clauses below do not handle.
				if (string.IsNullOrWhiteSpace(configuredFolderId))
				{
					throw new StorageDiscoveryException("Unable to find storage folder path " + _boxStorage.Source.FolderPath + " of user " + user.Login);
				}
				// Pages hold up to 1000 items, and each page is queued and its subfolders walked
				// depth-first before the next page is fetched.
				await foreach (IList<BoxItem> item in boxItemsRequests.GetFolderItems(userClient, configuredFolderId, _boxItemRequestFields, 1000, cancellationToken))
				{
					await RetrieveItemsInFolder(storageDiscoveryWorker, item, user, userClient, scan, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
				}
			}
			catch (BoxUserActionNeededException ex)
			{
				ServiceLogger.LogError(LoggerName.BoxDiscovery, ex.Message);
			}
			catch (BoxSdkRequestException innerException)
			{
				throw new StorageDiscoveryException("Unable to discover files for " + user.Login, innerException);
			}
		}, EnvironmentVariable.DegreeOfParallelismEnv, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		await storageDiscoveryWorker.StopWork().ConfigureAwait(continueOnCapturedContext: false);
	}

	private async Task<IEnumerable<BoxUser>> GetFilteredBoxUsers(IBoxClient adminClient, CancellationToken cancellationToken)
	{
		return (!_boxStorage.Source.GroupName.IsNullOrWhiteSpace()) ? (await _boxRequestsFactory.CreateBoxGroupsRequests().GetGroupMembers(adminClient, _boxStorage.Source.GroupName, null, cancellationToken).ConfigureAwait(continueOnCapturedContext: false)) : (await _boxRequestsFactory.CreateBoxUsersRequests().GetFilteredBoxUsersByUserNameAndId(adminClient, _boxStorage.Source.UserName, _boxStorage.Source.UserId, cancellationToken).ConfigureAwait(continueOnCapturedContext: false));
	}

	private async Task<string> GetConfiguredFolderId(IBoxClient userClient, IBoxItemsRequests boxItemsRequests, CancellationToken cancellationToken)
	{
		string text;
		if (string.IsNullOrWhiteSpace(_boxStorage.Source.FolderPath))
		{
			// "0" is the Box id of a user's root folder.
			text = "0";
		}
		else
		{
			BoxFolder configuredFolder = (BoxFolder)await boxItemsRequests.GetBoxStorageConfiguredFolder(userClient, _boxStorage.Source.FolderPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			// A path that is not found gives null here, which Crawl turns into
			// StorageDiscoveryException. An item that is not a folder makes the cast throw
			// instead.
			text = configuredFolder?.Id;
		}
		return text;
	}

	private async Task RetrieveItemsInFolder(IStorageDiscoveryWorker storageDiscoveryWorker, IList<BoxItem> itemList, BoxUser boxUser, IBoxClient userClient, Scan scan, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		IBoxItemsRequests boxItemsRequests = _boxRequestsFactory.CreateBoxItemsRequests();
		// The current page is queued before recursing, so a parent's items are enqueued before
		// their children's.
		AddItemsToProcessQueue(storageDiscoveryWorker, scan, itemList, boxUser, cancellationToken);
		foreach (BoxItem folder in itemList.Where((BoxItem o) => o.IsItemFolder()))
		{
			await foreach (IList<BoxItem> folderItems in boxItemsRequests.GetFolderItems(userClient, folder.Id, _boxItemRequestFields, 1000, cancellationToken))
			{
				await RetrieveItemsInFolder(storageDiscoveryWorker, folderItems, boxUser, userClient, scan, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			}
		}
	}

	private void AddItemsToProcessQueue(IStorageDiscoveryWorker storageDiscoveryWorker, Scan scan, IList<BoxItem> itemList, BoxUser user, CancellationToken cancellationToken)
	{
		BoxProcessorInput boxProcessorInput;
		switch (scan.ScanType)
		{
		// Instant and scheduled scans share the regular processor input. ProcessFile scans enqueue
		// nothing, and any other scan type throws ArgumentOutOfRangeException.
		case ScanType.Instant:
		case ScanType.Scheduled:
			boxProcessorInput = new BoxRegularDiscoveryProcessorInput
			{
				BoxItemList = itemList,
				BoxUser = user,
				CancellationToken = cancellationToken,
				Scan = scan
			};
			break;
		case ScanType.NewFiles:
			boxProcessorInput = new BoxRtpDiscoveryProcessorInput(this.LogAggregator)
			{
				BoxItemList = itemList,
				CancellationToken = cancellationToken,
				BoxUser = user,
				Scan = scan
			};
			break;
		case ScanType.ProcessFile:
			boxProcessorInput = null;
			break;
		default:
			throw new ArgumentOutOfRangeException("ScanType");
		}
		BoxProcessorInput input = boxProcessorInput;
		if (input != null)
		{
			storageDiscoveryWorker.EnqueueToWork(input);
		}
	}
}
