/*
 * Multi-tenant job base with AutoReset off; the constructor only forwards its dependencies to
 * MultiTenantJob.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdcs.job.dispatcher;

internal abstract class OneTimeMultiTenantJob : MultiTenantJob
{
    protected OneTimeMultiTenantJob(IMediator mediator, ITenantProvider tenantProvider) : base(mediator, tenantProvider) { }
    protected override bool AutoReset => false;
}
