/*
 * Result of any update branch: the base result, key and message, plus the updated user when there
 * is one.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class UpdateUserPipelineResponse : HandlerResponse
{
    public UserDto? UpdatedUser { get; set; }
}
