/*
 * Every ten minutes per tenant, and also on demand through StartJobOnDemand, fetches the license
 * through MediatR and caches whether it is Valid for fifteen minutes. It then publishes the full
 * license response on the event bus. Both entry points run the same Execute inside a timing scope.
 * The on-demand path calls Execute directly, without the per-tenant loop in DoJobInternal.
 */
using MediatR;
using jalridex.mdcs.license.client;
using Serilog;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class LicenseValidateJob : MultiTenantJob, ILicenseValidateJob
{
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    
    /// <summary>
    /// Kept as its own field because the base class's copy of the same mediator is private.
    /// </summary>
    private readonly IMediator _mediator;
    private readonly ICacheHashService _cacheHashService;

    public LicenseValidateJob(IMediator mediator,
        ICacheServiceFactory cacheServiceFactory,
        IEventBusService eventBusService,
        ITenantProvider tenantProvider,
        IEventBusTenantProvider eventBusTenantProvider
        ) : base(mediator, tenantProvider)
    {
        _eventBusService = eventBusService;
        _eventBusTenantProvider = eventBusTenantProvider;
        _mediator = mediator;
        // The hash service is created once per job instance and reused on every run.
        _cacheHashService = cacheServiceFactory.CreateHashService();
    }

    protected override TimeSpan RunInterval => TimeSpan.FromMinutes(10);

    protected override string JobName => "LicenseValidateJob";

    protected override bool UseSemaphore => true;

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var _ = TimeMeasure.Start(GetJobTemplateLog());
        await Execute(cancellationToken);
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        var response = await _mediator.Send(new GetLicenseQueryRequest(), cancellationToken);
        
        // A missing LicenseValidation, or any result other than Valid, counts as invalid, so the
        // cached flag is false.
        var isValid = response.LicenseValidation?.ValidationResult == LicenseValidationDto.ValidationResultType.Valid;

        if (!isValid)
        {
            Log.Warning(@"License is not valid anymore");
        }

        // The 15-minute expiry is longer than the 10-minute interval, so the flag stays present
        // between runs. If the next run throws before reaching this call, the entry expires five
        // minutes after that run was due.
        await _cacheHashService.Set(
            key: "MDSS-Cache-License-Validation-Status", 
            value: isValid,
            cacheOptions: new CacheOptions
            {
                ExpirationTimeSpan = TimeSpan.FromMinutes(15),
                ExpirationType = ExpirationType.PerItem
            },
            cancellationToken: cancellationToken);

        // Published on every run, whether the license is valid or not, with the whole query
        // response as the payload.
        await _eventBusService.PublishLicenseDataApiEvent(new LicenseDataApiEvent
        {
            License = response,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);
    }

    public async Task StartJobOnDemand(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var _ = TimeMeasure.Start(GetJobTemplateLog());
        await Execute(cancellationToken);
    }
}
