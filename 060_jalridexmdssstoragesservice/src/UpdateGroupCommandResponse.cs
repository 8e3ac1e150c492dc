/*
 * Update outcome: on success UpdatedGroup holds the merged group as stored, and on failure it
 * stays null.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class UpdateGroupCommandResponse : HandlerResponse
{
    public GroupDto? UpdatedGroup { get; init; }
}
