/*
 * Records configuration export and import events for the user given at construction through the
 * import/export log service. Export is always logged as Success, while import first maps the
 * command's outcome to a log result. Both build ImportExportOptions from the SMTP and license
 * flags in the first two positions with the other four options false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
	internal sealed class ImportExportAuditor : AuditorBase, IImportExportAuditor
	{
		private readonly IImportExportLogService _importExportLogService;

		/// <summary>
		/// Internal, so only code in this assembly can create the auditor.
		/// </summary>
		internal ImportExportAuditor(IImportExportLogService importExportLogService,
			User currentUser) : base(currentUser)
		{
			_importExportLogService = importExportLogService ?? throw new ArgumentNullException(nameof(importExportLogService));
		}

		public async Task LogExportConfig(bool exportSmtp, bool exportLicense, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// The method takes no outcome, so Success is fixed here; only the SMTP and license
			// flags vary, for example true/false gives options (true, false, false, false, false,
			// false).
			await _importExportLogService.LogExportConfig(new mdss.core.infrastructure.ImportExportOptions(exportSmtp, exportLicense, false, false, false, false), CurrentUser.ToLogDto(),
				mdss.core.infrastructure.ImportExportLogResult.Success, cancellationToken).ConfigureAwait(false);
		}

		public async Task LogImportConfig(ImportSettingsCommandResponse importSettingsCommandResponse,
			bool importSmtp, bool importLicense, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Five result types map one-to-one; any other value throws before anything is logged.
			var importExportLogResult = importSettingsCommandResponse.Result switch
			{
				ImportSettingsCommandResponse.ResultType.Success => ImportExportLogResult.Success,
				ImportSettingsCommandResponse.ResultType.FailedToUpgradeConfigFile => ImportExportLogResult.FailedToUpgradeConfigFile,
				ImportSettingsCommandResponse.ResultType.FailedRequestBodyIsEmpty => ImportExportLogResult.FailedRequestBodyIsEmpty,
				ImportSettingsCommandResponse.ResultType.FailedToActivateLicense => ImportExportLogResult.FailedToActivateLicense,
				ImportSettingsCommandResponse.ResultType.FailedToDeserializeConfigFile => ImportExportLogResult.FailedToDeserializeConfigFile,
				_ => throw new ArgumentOutOfRangeException(nameof(importSettingsCommandResponse.Result))
			};

			// The mapped value belongs to the gateway-side enum and is converted by ToLogEnum into
			// the infrastructure enum the log service takes.
			await _importExportLogService.LogImportConfig(new mdss.core.infrastructure.ImportExportOptions(importSmtp, importLicense, false, false, false, false),
				CurrentUser.ToLogDto(),
				importExportLogResult.ToLogEnum<mdss.core.infrastructure.ImportExportLogResult>(), cancellationToken).ConfigureAwait(false);
		}
	}
}
