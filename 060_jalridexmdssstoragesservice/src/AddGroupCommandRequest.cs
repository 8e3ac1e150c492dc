/*
 * Carries the new group's details and the calling user; AddGroupCommandHandler receives it through
 * MediatR and logs UserInfo with the added group.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
public sealed class AddGroupCommandRequest : IRequest<AddGroupCommandResponse>, IBlockDuringReEncryption
{
    public required GroupInformation GroupInformation { get; init; }
    public required UserInfo UserInfo { get; init; }
}
