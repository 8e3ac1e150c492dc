/*
 * Reads or imports OcmConfigs by VPackConfigType; an import reports its outcome as a bool.
 */
using jalridex.mdss.ocm;

namespace jalridex.mdcs.job.dispatcher;

internal interface IVPackConfigService
{
    Task<OcmConfigs> GetConfig(VPackConfigType configType, CancellationToken cancellationToken);

    Task<bool> ImportConfig(VPackConfigType configType, OcmConfigs config, CancellationToken cancellationToken);
}
