using MediatR;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

/// <summary>
/// Attempts to return all storage units for an account
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class EnumerateAccountAvailableStorageUnitsCommandRequest : IRequest<EnumerateAccountAvailableStorageUnitsCommandResponse>
{
    /// <summary>Gets or sets the account id.</summary>
    /// <value>The account id.</value>
    public required string AccountId { get; set; }
}
