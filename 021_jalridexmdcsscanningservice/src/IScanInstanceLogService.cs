/*
 * Records a scan-instance action together with its handler response and the acting user's
 * information.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service;

internal interface IScanInstanceLogService
{
    Task LogAction(ScanInstance scanInstance, ScanInstanceLogAction logAction, HandlerResponse response, UserInfo userInfo, CancellationToken cancellationToken = default);
}     
