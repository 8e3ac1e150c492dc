/*
 * Names the account by AccountId with its changed fields and caller; the handler overwrites
 * AccountInformation.Credentials with processed credentials once they validate.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
public sealed class UpdateAccountCommandRequest : IRequest<UpdateAccountCommandResponse>, IBlockDuringReEncryption
{
    public required string AccountId { get; init; }
    public required UpdateAccountInformation AccountInformation { get; init; }
    public required UserInfo UserInfo { get; init; }
}
