/*
 * Delete result plus DeletedCount, which stays 0 on errors and on multiple-session deletes.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class DeleteRefreshTokenCommandResponse : HandlerResponse
{
    public int DeletedCount { get; set; }
}
