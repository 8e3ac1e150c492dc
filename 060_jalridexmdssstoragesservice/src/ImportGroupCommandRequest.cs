/*
 * Carries the group to import, including its ID, name and description, and the user info recorded
 * with the add log entry.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using MediatR;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class ImportGroupCommandRequest : IRequest<ImportGroupCommandResponse>
{
    required public GroupDto Group { get; init; }
    required public UserInfo UserInfo { get; init; }
}
