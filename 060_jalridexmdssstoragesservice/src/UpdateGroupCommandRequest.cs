/*
 * Names the group to update, the new values to apply and the user info recorded with the update
 * log entry. Null values in GroupInformation keep the stored ones.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;
using MediatR;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class UpdateGroupCommandRequest : IRequest<UpdateGroupCommandResponse>
{
    required public string GroupId { get; init; }
    required public UpdateGroupInformation GroupInformation { get; init; }
    required public UserInfo UserInfo { get; init; }
}
