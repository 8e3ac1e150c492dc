/*
 * Records a scan-pool action together with its handler response and the acting user's information.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service;

internal interface IScanPoolLogService
{
    Task LogAction(ScanPool scanPool, ScanPoolLogAction logAction, HandlerResponse response, UserInfo userInfo, CancellationToken cancellationToken = default);
}     
