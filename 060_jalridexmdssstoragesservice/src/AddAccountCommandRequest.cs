/*
 * Input for adding an account: the account details and the acting user, both required when the
 * object is created and init-only afterwards, plus the IBlockDuringReEncryption marker.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class AddAccountCommandRequest : IRequest<AddAccountCommandResponse>, IBlockDuringReEncryption
{
    public required AccountInformation AccountInformation { get; init; }

    public required UserInfo UserInfo { get; init; }
}
