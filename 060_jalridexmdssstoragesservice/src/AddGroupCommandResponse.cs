/*
 * Group is set only on success; error responses carry just Result, ResponseKey and
 * ResponseMessage.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;


[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
public sealed class AddGroupCommandResponse : HandlerResponse
{
    public GroupDto Group { get; init; }
}
