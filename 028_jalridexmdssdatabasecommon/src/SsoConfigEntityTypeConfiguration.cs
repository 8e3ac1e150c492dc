/*
 * Stores a tenant's single sign-on setup in the ssoconfigs table. The setup covers the provider
 * and type, the client credentials, the identity-provider endpoints, certificate and issuer, and
 * the administrator and read-only role names. Every field is required and init-only, so a record
 * must be built complete, and code outside object initializers cannot change a loaded record's
 * fields.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
[Serializable]
public sealed class SsoConfig : IAuditable, IMultiTenant
{
    public required string Id { get; init; }

    public required bool IsEnabled { get; init; }

    public required SingleSignOnProvider SsoProvider { get; init; }

    public required SingleSignOnType SsoType { get; init; }

    public required string BaseUrl { get; init; }

    public required string ClientId { get; init; }

    public required string ClientSecret { get; init; }

    public required string Authority { get; init; }

    public required string IdentityProviderCertificate { get; init; }

    public required string IdentityProviderIssuer { get; init; }

    public required string LoginUrl { get; init; }

    public required string LogoutUrl { get; init; }

    public required string AdministratorRoleName { get; init; }

    public required string ReadonlyRoleName { get; init; }

    /// <summary>
    /// Unlike the other fields, CreatedAt and LastUpdated stay nullable in the class, yet they are
    /// mapped NOT NULL below.
    /// </summary>
    public DateTime? CreatedAt { get; set; }

    public DateTime? LastUpdated { get; set; }

    public string? TenantId { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class SsoConfigEntityTypeConfiguration : IEntityTypeConfiguration<SsoConfig>
{
    public void Configure(EntityTypeBuilder<SsoConfig> builder)
    {
        builder.ToTable("ssoconfigs");
        builder.HasKey(u => u.Id);
        // IsRequired on each field mirrors the required modifiers on the class, so both object
        // creation and the schema demand every value. In the schema, only TenantId may be null.
        builder.Property(u => u.IsEnabled).IsRequired();
        builder.Property(u => u.SsoProvider).IsRequired();
        builder.Property(u => u.SsoType).IsRequired();
        builder.Property(u => u.BaseUrl).IsRequired();
        builder.Property(u => u.ClientId).IsRequired();
        builder.Property(u => u.ClientSecret).IsRequired();
        builder.Property(u => u.Authority).IsRequired();
        builder.Property(u => u.IdentityProviderCertificate).IsRequired();
        builder.Property(u => u.IdentityProviderIssuer).IsRequired();
        builder.Property(u => u.LoginUrl).IsRequired();
        builder.Property(u => u.LogoutUrl).IsRequired();
        builder.Property(u => u.AdministratorRoleName).IsRequired();
        builder.Property(u => u.ReadonlyRoleName).IsRequired();

        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();

        builder.Property(u => u.TenantId);
    }
}
