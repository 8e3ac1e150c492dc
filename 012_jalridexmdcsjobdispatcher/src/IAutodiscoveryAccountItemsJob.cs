namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Adds an on-demand run of account autodiscovery for one account.
/// </summary>
internal interface IAutodiscoveryAccountItemsJob : IJob
{
    Task StartAccountAutodiscoveryOnDemand(string accountId, string tenantId, CancellationToken cancellationToken = default);
}
