/*
 * Role-change response with an internal outcome and user. Failures cover unparseable or undefined
 * roles, a caller targeting themselves, and a missing user.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public sealed class UpdateUserRoleDto : RestResponse
    {
        internal ResultType Result { get; init; }
        internal User? User { get; init; }

        internal enum ResultType
        {
            Success,

            FailedParsingError,
            FailedRoleNotDefined,
            FailedCurrentUserIsTheSameAsTargetUser,
            FailedUserNotFound
        }
    }
}
