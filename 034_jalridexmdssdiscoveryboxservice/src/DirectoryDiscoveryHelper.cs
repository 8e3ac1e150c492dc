using jalridex.mdcs.box;
using jalridex.mdss.discovery;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.box.service
{
	/// <summary>
	/// The helper for locating a directory.
	/// </summary>
	internal sealed class DirectoryDiscoveryHelper : IDirectoryDiscoveryHelper
	{
		private readonly IBoxRequestsFactory _boxRequestsFactory;

		public DirectoryDiscoveryHelper(IBoxRequestsFactory boxRequestsFactory)
		{
			_boxRequestsFactory = boxRequestsFactory;
		}
		
		/// <summary>
		/// Returns the folder id for the Box source dir of <paramref name="storageMessage"/>.
		/// </summary>
		/// <param name="boxClient"></param>
		/// <param name="storageMessage"></param>
		/// <param name="boxDirectoryDetails"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		public async Task<string> GetFolderId(
			IBoxClient boxClient,
			BoxStorageMessage storageMessage,
			BoxDirectoryDetails boxDirectoryDetails,
			CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// An explicit folder id in the directory details takes precedence over the configured
			// folder path.
			var folderId = boxDirectoryDetails.FolderId;
			if (string.IsNullOrWhiteSpace(folderId) is false)
			{
				return folderId;
			}

			// "0" is the fallback id, used when neither a folder id nor a folder path is given.
			folderId = "0";
			if (string.IsNullOrWhiteSpace(storageMessage.BoxStorageSource.FolderPath) is false)
			{
				folderId = await GetConfiguredFolderId(boxClient, storageMessage.BoxStorageSource.FolderPath, cancellationToken).ConfigureAwait(false);
			}

			return folderId;
		}

		/// <summary>
		/// Returns the folder id of the source dir.
		/// </summary>
		/// <param name="userClient"></param>
		/// <param name="folderPath"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		private async Task<string> GetConfiguredFolderId(IBoxClient userClient, string folderPath, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			// A null result from the path lookup also falls back to "0", the same as having no
			// path configured.
			return (await _boxRequestsFactory.CreateBoxItemsRequests().GetBoxStorageConfiguredFolder(userClient, folderPath, cancellationToken)
											 .ConfigureAwait(false))?.Id ?? "0";
		}
	}
}
