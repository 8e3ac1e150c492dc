/*
 * A MediatR notification that carries a tenant id and a single sign-on provider.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;
/// <summary>
/// Record value equality compares both TenantId and Provider.
/// </summary>
internal sealed record SsoConfigChangedNotification(string TenantId, SingleSignOnProvider Provider) : INotification;
