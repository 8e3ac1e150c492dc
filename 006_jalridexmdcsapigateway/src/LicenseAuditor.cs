/*
 * Writes license audit entries for the user given at construction, but only for a successful
 * deactivation or activation; any other result writes nothing and raises no error.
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
	internal sealed class LicenseAuditor : AuditorBase, ILicenseAuditor
	{
		private readonly ILicenseLogService _licenseLogService;

		internal LicenseAuditor(ILicenseLogService licenseLogService,
			User currentUser) : base(currentUser)
		{
			_licenseLogService = licenseLogService ?? throw new ArgumentNullException(nameof(licenseLogService));
		}

		public async Task LogLicenseDeactivation(DeactivationDto resultDeactivationDto, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (resultDeactivationDto.Result == DeactivationDto.ResultType.Success)
			{
				// Deactivation always logs the fixed Deactivation action.
				await _licenseLogService.LogLicenseStatus(LicenseAction.Deactivation, CurrentUser, cancellationToken).ConfigureAwait(false);
			}
		}


		/// <summary>
		/// The caller supplies the action to log, so the response result only decides whether an
		/// entry is written.
		/// </summary>
		public async Task LogLicenseActivation(ActivationDto resultActivationDto, LicenseAction action, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			if (resultActivationDto.Result == ActivationDto.ResultType.Success)
			{
				await _licenseLogService.LogLicenseStatus(action, CurrentUser, cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
