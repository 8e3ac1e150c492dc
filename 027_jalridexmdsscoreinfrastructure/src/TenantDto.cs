/*
 * Carries a tenant's id and customer name, both required at construction, plus creation and
 * last-update timestamps that may be null.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.core.infrastructure
{
    /// <summary>
    /// Tenant data transfer object
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "DTO class with no logic to test")]
    public sealed class TenantDto
    {
        public required string Id { get; init; }
        public required string CustomerName { get; init; }
        public DateTime? CreatedAt { get; init; }
        public DateTime? LastUpdated { get; init; }
    }
}
