/*
 * Records the deletion of scans as a report audit entry for the user given at construction,
 * logging failures as well as successes. The static using of ReportLog lets ReportLogResult be
 * named without its enclosing type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.logging.client;
using static jalridex.mdcs.models.ReportLog;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
	internal sealed class ReportAuditor : AuditorBase, IReportAuditor
	{
		private readonly IReportLogService _reportLogService;

		internal ReportAuditor(IReportLogService reportLogService,
			User currentUser) : base(currentUser)
		{
			_reportLogService = reportLogService ?? throw new ArgumentNullException(nameof(reportLogService));
		}

		public async Task LogRemoveReport(DeleteScansCommandResponse deleteScansCommandResponse,
			CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// The generic Failed outcome is recorded as Failed. Unmapped
			// values throw before anything is logged.
			var reportLogResult = deleteScansCommandResponse.Result switch
			{
				DeleteScansCommandResponse.ResultType.Success => ReportLogResult.Success,
				DeleteScansCommandResponse.ResultType.Failed => ReportLogResult.Failed,
				DeleteScansCommandResponse.ResultType.FailedToDeleteFiles => ReportLogResult.FailedToDeleteFiles,
				DeleteScansCommandResponse.ResultType.FailedInvalidListOfIds => ReportLogResult.FailedInvalidListOfIds,
				DeleteScansCommandResponse.ResultType.FailedToFilterInstantScheduledAndRtpScans => ReportLogResult.FailedToFilterInstantScheduledAndRtpScans,
				_ => throw new ArgumentOutOfRangeException(nameof(deleteScansCommandResponse.Result))
			};

			// DeletedScans is passed as the response holds it, alongside the mapped result,
			// whatever the outcome.
			await _reportLogService.LogRemoveScan(deleteScansCommandResponse.DeletedScans,
				reportLogResult, CurrentUser, cancellationToken).ConfigureAwait(false);
		}
	}
}
