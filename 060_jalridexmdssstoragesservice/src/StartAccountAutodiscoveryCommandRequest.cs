using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

/// <summary>
/// Attempts to launch the autodiscovery process for an account
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class StartAccountAutodiscoveryCommandRequest : IRequest<StartAccountAutodiscoveryCommandResponse>, IBlockDuringReEncryption
{
    /// <summary>Gets or sets the account id.</summary>
    public required string AccountId { get; set; }

    /// <summary>Gets or sets the protocol type.</summary>
    public required ProtocolType ProtocolType { get; set; }

    /// <summary>Gets or sets the vendor type.</summary>
    public VendorType? VendorType { get; set; }

    /// <summary>Gets or sets the credentials.</summary>
    public required string Credentials { get; set; }

    /// <summary>Gets or sets the group id.</summary>
    public required string GroupId { get; set; }
}
