/*
 * Decides whether a new cloud-handled real-time scan has hit the polling limit. It returns true
 * only when the handling type is CLOUD, the configured limit is zero or more, and the deployment
 * setting is Cloud. The in-progress real-time CLOUD scans must also number at least that limit.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class CloudRtpPollingLimitValidator : ICloudRtpPollingLimitValidator
{
	private readonly IScanRepository _scanRepository;
	private readonly ISettingsRepository _settingsRepository;

	public CloudRtpPollingLimitValidator(IScanRepository scanRepository, ISettingsRepository settingsRepository)
	{
		_scanRepository = scanRepository ?? throw new ArgumentNullException(nameof(scanRepository));
		_settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
	}

	public async Task<bool> IsLimitReached(RealTimeHandlingType? handlingType, CancellationToken cancellationToken)
	{
		// A negative limit disables the check entirely.
		if (handlingType != RealTimeHandlingType.CLOUD || EnvironmentVariable.CloudRtpPollingLimit < 0)
		{
			return false;
		}

		var settings = await _settingsRepository.GetDeploymentType(cancellationToken);

		if (!DeploymentType.Cloud.EqualsString(settings?.Value))
		{
			return false;
		}
		var scanRps = (await _scanRepository.GetByEventFilter(new()
		{
			ScanType = [ScanType.RealTime],
			ScanningState = [ScanningState.IN_PROGRESS],
			RealTimeHandlingType = RealTimeHandlingType.CLOUD,
		}, cancellationToken)).Scans.Count();
		// Example: with a limit of 3, three running scans give true and two give false. A limit of
		// 0 gives true for any count.
		return scanRps >= EnvironmentVariable.CloudRtpPollingLimit;
	}
}
