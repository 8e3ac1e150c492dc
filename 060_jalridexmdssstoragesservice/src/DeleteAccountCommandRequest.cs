using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

/// <summary>
/// Attempts to delete an existing account with the specified id
/// </summary>

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class DeleteAccountCommandRequest : IRequest<DeleteAccountCommandResponse>, IBlockDuringReEncryption
{
    /// <summary>Gets or sets the account id.</summary>
    /// <value>The account id.</value>
    public required string AccountId { get; set; }

    /// <summary>Gets or sets the user who performed the account removal action.</summary>
    /// <value>The user info.</value>
    public required UserInfo UserInfo { get; set; }

}
