/*
 * Builds a FileTaggingAuditor per call: the log service and storage provider come from constructor
 * injection and are shared by every auditor it creates, while the user is looked up each time from
 * the given id through IAuditorHelper.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
	internal sealed class PostActionsAuditorFactory : IPostActionsAuditorFactory
	{
		private readonly IFileTaggingLogService _fileTaggingLogService;
		private readonly IAuditorHelper _auditorHelper;
		private readonly IStorageProvider _storageProvider;

		public PostActionsAuditorFactory(IFileTaggingLogService fileTaggingLogService, IAuditorHelper auditorHelper,
			IStorageProvider storageProvider)
		{
			_fileTaggingLogService = fileTaggingLogService ?? throw new ArgumentNullException(nameof(fileTaggingLogService));
			_auditorHelper = auditorHelper ?? throw new ArgumentNullException(nameof(auditorHelper));
			_storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
		}

		/// <summary>
		/// The user lookup is the only awaited step; its result goes straight into the new
		/// auditor's constructor.
		/// </summary>
		public async Task<IFileTaggingAuditor> CreateFileTaggingAuditor(string currentUserId)
		{
			var fileTaggingLogService = _fileTaggingLogService;
			var pluginStorageProvider = _storageProvider;
			var currentUser = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
			return new FileTaggingAuditor(fileTaggingLogService, pluginStorageProvider, currentUser);
		}
	}
}
