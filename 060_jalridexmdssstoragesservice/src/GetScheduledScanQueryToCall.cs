/*
 * Chooses whether a scheduled scan is fetched by id or by event filter.
 */
namespace jalridex.mdss.storages.service;

internal enum GetScheduledScanQueryToCall
{
    GetById = 0,
    GetByEventFilter = 1,
}
