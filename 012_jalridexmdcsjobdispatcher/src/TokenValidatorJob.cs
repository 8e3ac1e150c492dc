/*
 * Once a day, asks over the event bus for the tenant's expired refresh tokens to be deleted and
 * logs how many were removed. Cancellation is checked before the timed run begins, and an
 * unsuccessful response logs its message and ends the run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class TokenValidatorJob : MultiTenantJob, ITokenValidatorJob
{
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    /// <summary>
    /// A fixed one-day interval, not taken from an environment variable like some other jobs.
    /// </summary>
    protected override TimeSpan RunInterval => TimeSpan.FromDays(1);
    protected override string JobName => nameof(TokenValidatorJob);
    protected override bool UseSemaphore => true;

    public TokenValidatorJob(IEventBusService eventBusService,
        IMediator mediator,
        ITenantProvider tenantProvider,
        IEventBusTenantProvider eventBusTenantProvider)
        : base(mediator, tenantProvider)
    {
        _eventBusService = eventBusService;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The timing scope covers the single RPC and its result logging.
        using var _ = TimeMeasure.Start(GetJobTemplateLog());
        await Execute(cancellationToken);
    }
    
    private async Task Execute(CancellationToken cancellationToken)
    {
        // Delete all expired tokens
        DeleteRefreshTokenRpcResponse deleteRefreshTokenRpcResponse = await _eventBusService.PublishRpc<
            DeleteRefreshTokenRpcEvent, DeleteRefreshTokenRpcResponse>(
            new DeleteRefreshTokenRpcEvent
            {
                Type = DeleteRefreshTokenQueryType.ByExpiredTokens,
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);

        // On failure no count is logged, and the response message is included in the error.
        if (deleteRefreshTokenRpcResponse.Result != RpcResponse.ResultType.Success)
        {
            Log.Error("Unable to delete expired tokens.({Message})", deleteRefreshTokenRpcResponse.ResponseMessage);
            return;
        }
        
        // DeletedCount is logged as returned, including zero.
        Log.Information("Number of tokens deleted: {NumberOfDeletedTokens}.", deleteRefreshTokenRpcResponse.DeletedCount);
    }
}
