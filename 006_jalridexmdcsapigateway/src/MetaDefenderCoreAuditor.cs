/*
 * Translates add, update and delete responses for a MetaDefender Core server into audit entries
 * for the user given at construction. Add and update share one result mapping in
 * GetMetaDefenderLogResult and differ only in which log-service method gets it; delete has its own
 * mapping. Each method passes the core and core pool carried on the response with the mapped
 * result, so failures are logged as well as successes. A result outside a mapping throws
 * ArgumentOutOfRangeException before anything is logged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
	internal sealed class MetaDefenderCoreAuditor : AuditorBase, IMetaDefenderCoreAuditor
	{
		private readonly IMetaDefenderLogService _metaDefenderAuditService;

		internal MetaDefenderCoreAuditor(IMetaDefenderLogService metaDefenderLogService,
			User currentUser) : base(currentUser)
		{
			_metaDefenderAuditService = metaDefenderLogService ?? throw new ArgumentNullException(nameof(metaDefenderLogService));
		}

		public async Task LogAddMetaDefenderCore(AddOrUpdateMetaDefenderCoreCommandResponse addOrUpdateMetaDefenderCore, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			// Mapping runs before the log call, so an unmapped result throws without writing an
			// entry.
			var result = GetMetaDefenderLogResult(addOrUpdateMetaDefenderCore);
			// The core and pool are taken from the response as they are, whatever the result.
			await _metaDefenderAuditService.LogAddMetaDefenderCore(addOrUpdateMetaDefenderCore.MetaDefenderCore,
				addOrUpdateMetaDefenderCore.CorePool,
				CurrentUser,
				result, cancellationToken)
				.ConfigureAwait(false);
		}

		public async Task LogUpdateMetaDefenderCore(AddOrUpdateMetaDefenderCoreCommandResponse addOrUpdateMetaDefenderCore, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var result = GetMetaDefenderLogResult(addOrUpdateMetaDefenderCore);

			// Same inputs as the add path; only the log-service method differs.
			await _metaDefenderAuditService.LogUpdateMetaDefenderCore(addOrUpdateMetaDefenderCore.MetaDefenderCore,
				addOrUpdateMetaDefenderCore.CorePool, CurrentUser, result, cancellationToken).ConfigureAwait(false);
		}

		public async Task LogDeleteMetaDefenderCore(DeleteMetaDefenderCoreCommandResponse deleteMetaDefenderCore, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Delete failures map to their own log results, for example FailedLastMdCoreFromPool
			// gives LastMdCoreFromPool and FailedCorePoolNotFound gives CorePoolNotFound.
			var result = deleteMetaDefenderCore.Result switch
			{
				DeleteMetaDefenderCoreCommandResponse.ResultType.Success => MetaDefenderLogResult.Success,
				DeleteMetaDefenderCoreCommandResponse.ResultType.FailedToDeleteMetaDefenderCoreServer => MetaDefenderLogResult.MetaDefenderCoreError,
				DeleteMetaDefenderCoreCommandResponse.ResultType.FailedMetadefenderCoreNotFound => MetaDefenderLogResult.MetaDefenderCoreNotFound,
				DeleteMetaDefenderCoreCommandResponse.ResultType.FailedCorePoolNotFound => MetaDefenderLogResult.CorePoolNotFound,
				DeleteMetaDefenderCoreCommandResponse.ResultType.FailedLastMdCoreFromPool => MetaDefenderLogResult.LastMdCoreFromPool,
				_ => throw new ArgumentOutOfRangeException(nameof(deleteMetaDefenderCore.Result))
			};

			// Logged as a removal whether the delete succeeded or not, with the result telling
			// them apart.
			await _metaDefenderAuditService.LogRemoveMetaDefenderCore(deleteMetaDefenderCore.MetaDefenderCore, deleteMetaDefenderCore.CorePool, CurrentUser,
				result,
				cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Unchanged is recorded as a failure result rather than as success. An engine error maps
		/// to the same MetaDefenderCoreError result that a failed delete uses.
		/// </summary>
		private static MetaDefenderLogResult GetMetaDefenderLogResult(AddOrUpdateMetaDefenderCoreCommandResponse addOrUpdateMetaDefenderCore)
		{
			// Each of the six handled values maps to one log result; duplicate core, invalid
			// settings and missing rule keep separate results.
			var result = addOrUpdateMetaDefenderCore.Result switch
			{
				AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.Success => MetaDefenderLogResult.Success,
				AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.Unchanged => MetaDefenderLogResult.Unchanged,
				AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedDuplicateCore => MetaDefenderLogResult.DuplicateCore,
				AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedSettingsInvalid => MetaDefenderLogResult.SettingsInvalid,
				AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedMetaDefenderRuleNotFound => MetaDefenderLogResult.MetaDefenderRuleNotFound,
				AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedMetaDefenderCoreError => MetaDefenderLogResult.MetaDefenderCoreError,
				_ => throw new ArgumentOutOfRangeException(nameof(addOrUpdateMetaDefenderCore.Result))
			};
			return result;
		}
	}
}
