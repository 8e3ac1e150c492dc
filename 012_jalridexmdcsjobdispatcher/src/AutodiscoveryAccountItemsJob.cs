/*
 * Starts storage autodiscovery for accounts that have it enabled, by publishing one start event
 * per account over the event bus. The scheduled DoJob fetches every account of the current tenant
 * with an RPC query, while StartAccountAutodiscoveryOnDemand fetches one account by id for a
 * caller-given tenant. Both take a static one-slot semaphore without waiting, so only one run
 * happens at a time across all instances of the class in the process. A trigger that arrives while
 * another run holds the lock is logged and dropped. Both paths map their account into a
 * ProcessAccountContext and hand it to ProcessAccount.
 */
using System.Text.Json;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

using DbQueryType = jalridex.mdss.discovery.DbQueryType;
namespace jalridex.mdcs.job.dispatcher;

internal sealed class AutodiscoveryAccountItemsJob : MultiTenantJob, IAutodiscoveryAccountItemsJob
{
    /// <summary>
    /// Static, so the lock is shared by every instance of this job in the process; an initial and
    /// maximum count of 1 makes it a mutual-exclusion lock.
    /// </summary>
    private static readonly SemaphoreSlim _globalSemaphore = new(1, 1);

    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public AutodiscoveryAccountItemsJob(IEventBusService eventBusService,
        IMediator mediator, ITenantProvider tenantProvider,
        IEventBusTenantProvider eventBusTenantProvider) : base(mediator, tenantProvider)
    {
        _eventBusService = eventBusService;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    /// <summary>
    /// 300 seconds, that is five minutes, reported to the base class.
    /// </summary>
    protected override TimeSpan RunInterval => TimeSpan.FromSeconds(300);
    protected override string JobName => nameof(AutodiscoveryAccountItemsJob);
    protected override bool UseSemaphore => true;

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using (TimeMeasure.Start(GetJobTemplateLog()))
        {
            // Tracked separately so the finally block releases only a slot this call actually
            // took; releasing an untaken slot of a semaphore with maximum 1 would throw
            // SemaphoreFullException.
            var lockAcquired = false;
            try
            {
                // A zero timeout makes WaitAsync return false at once instead of queuing behind a
                // running pass.
                lockAcquired = await _globalSemaphore.WaitAsync(0, cancellationToken);
                if (!lockAcquired)
                {
                    Log.Information("Autodiscovery already running.");
                    return;
                }

                await Execute(cancellationToken);
            }
            finally
            {
                if (lockAcquired)
                {
                    _globalSemaphore.Release();
                }
            }
        }
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        // Get all accounts
        var accountsResponse = await _eventBusService.PublishRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(
            new AccountDbQueryEvent
            {
                DbQueryType = DbQueryType.EnumerateAll,
                TenantId = _eventBusTenantProvider.TenantId
            },
            cancellationToken);

        if (accountsResponse.Result != RpcResponse.ResultType.Success)
        {
            Log.Error("Failed to retrieve all accounts for autodiscovery job");
            return;
        }

        // The list reply is deserialized into DTOs whose protocol and vendor values are cast to
        // the storage enums below.
        var accounts = JsonParser<AccountWithNewStoragesDto>.DeserializeCollection(accountsResponse.ListContent);
        foreach (var account in accounts)
        {
            // Accounts with AutoDiscovery off are skipped; the rest are processed in list order,
            // each awaited before the next starts.
            if (!account.AutoDiscovery)
            {
                continue;
            }

            // The tenant comes from the event-bus tenant provider, and a null VendorType stays
            // null instead of being cast.
            var processAccountContext = new ProcessAccountContext
            {
                AccountId = account.Id,
                AccountName = account.Name,
                GroupId = account.AutodiscoveryDestinationGroupId,
                ProtocolType = (StorageProtocolType)account.ProtocolType,
                VendorType = account.VendorType == null ? null : (StorageVendorType)account.VendorType,
                Credentials = account.Credentials,
                TenantId = _eventBusTenantProvider.TenantId
            };
            await ProcessAccount(processAccountContext, cancellationToken);
        }
    }

    /// <summary>
    /// Takes the tenant from the argument rather than the provider, and looks the account up by id.
    /// It shares the scheduled pass's semaphore, so an on-demand trigger during any running pass is
    /// skipped, not queued.
    /// </summary>
    public async Task StartAccountAutodiscoveryOnDemand(string accountId, string tenantId,
        CancellationToken cancellationToken = default)
    {
        var lockAcquired = false;
        try
        {
            lockAcquired = await _globalSemaphore.WaitAsync(0, cancellationToken);
            if (!lockAcquired)
            {
                Log.Information(
                    "Autodiscovery already running. Skipping on-demand trigger for Account {AccountId}.", accountId);
                return;
            }

            // Get a single account by id
            var accountResponse = await _eventBusService.PublishRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(
                new AccountDbQueryEvent
                {
                    DbQueryType = DbQueryType.GetById,
                    Content = JsonParser<GetAccountByIdRequest>.SerializeToElement(new GetAccountByIdRequest
                        { AccountId = accountId }),
                    TenantId = tenantId
                },
                cancellationToken);

            // A non-success reply or a null deserialization ends the call with an error log; the
            // finally block still releases the lock.
            if (accountResponse.Result != RpcResponse.ResultType.Success)
            {
                Log.Error("Failed to get account for Autodiscovery. AccountId: {AccountId}", accountId);
                return;
            }

            var account = JsonParser<AccountDto>.Deserialize(accountResponse.Content);
            if (account == null)
            {
                Log.Error("Failed to deserialize account for Autodiscovery. AccountId: {AccountId}", accountId);
                return;
            }

            // An account with AutoDiscovery off is left alone and nothing is logged.
            if (account.AutoDiscovery)
            {
                await ProcessAccount(new ProcessAccountContext
                {
                    AccountId = account.Id,
                    AccountName = account.Name,
                    GroupId = account.AutodiscoveryDestinationGroupId,
                    ProtocolType = account.ProtocolType,
                    VendorType = account.VendorType,
                    Credentials = account.Credentials,
                    TenantId = tenantId
                }, cancellationToken);
            }
        }
        finally
        {
            if (lockAcquired)
            {
                _globalSemaphore.Release();
            }
        }
    }

    /// <summary>
    /// Logs the account, then publishes one start event carrying the context's fields unchanged.
    /// </summary>
    private async Task ProcessAccount(ProcessAccountContext processAccountContext, CancellationToken cancellationToken)
    {
        Log.Information("Starting Autodiscovery for account (name: {AccountName}; id: {AccountId})",
            processAccountContext.AccountName, processAccountContext.AccountId);

        await _eventBusService.PublishStartAccountAutodiscoveryEvent(new StartAccountAutodiscoveryEvent
        {
            AccountId = processAccountContext.AccountId,
            GroupId = processAccountContext.GroupId,
            ProtocolType = processAccountContext.ProtocolType,
            VendorType = processAccountContext.VendorType,
            Credentials = processAccountContext.Credentials,
            TenantId = processAccountContext.TenantId
        }, cancellationToken);
    }

    /// <summary>
    /// Shared shape that both entry points map their different account DTOs into, so ProcessAccount
    /// handles a single type.
    /// </summary>
    private sealed class ProcessAccountContext
    {
        public required string AccountId { get; init; }
        public required string AccountName { get; init; }
        public required string GroupId { get; init; }
        public required StorageProtocolType ProtocolType { get; init; }
        public StorageVendorType? VendorType { get; init; }
        public required string Credentials { get; init; }
        public required string TenantId { get; init; }
    }
}
