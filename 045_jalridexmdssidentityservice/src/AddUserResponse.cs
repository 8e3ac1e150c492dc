/*
 * Result of adding a user: the HandlerResponse status fields plus the created user's DTO, which
 * the success paths fill in.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
    internal sealed class AddUserResponse : HandlerResponse
    {
        internal UserDto User { get; init; }
    }
}
