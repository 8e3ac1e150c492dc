using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

/// <summary>
/// Import account
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class ImportAccountCommandRequest : IRequest<ImportAccountCommandResponse>, IBlockDuringReEncryption
{
    /// <summary>Gets or sets the account.</summary>
    /// <value>The account.</value>
    public required ImportAccountDto Account { get; set; }

    /// <summary>Gets or sets the user who performed the account import action.</summary>
    /// <value>The user info.</value>
    public required UserInfo UserInfo { get; set; }


}
