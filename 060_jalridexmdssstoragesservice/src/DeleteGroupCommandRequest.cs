/*
 * Carries the ID of the group to delete and the user info that DeleteGroupCommandHandler passes to
 * the removal log.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;
using MediatR;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class DeleteGroupCommandRequest : IRequest<DeleteGroupCommandResponse>
{
    required public string GroupId { get; init; }
    required public UserInfo UserInfo { get; init; }
}
