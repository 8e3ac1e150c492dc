/*
 * Response for the finalize command, carrying only the inherited result and message fields.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class FinalizeUserTourCommandResponse
    : HandlerResponse
{
}
