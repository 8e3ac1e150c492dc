/*
 * Translates the five user deletion results into the like-named user cleanup results, so the
 * outcome of a deletion can be reported as the outcome of a cleanup.
 */
using System;

namespace jalridex.mdcs.api.gateway
{
    internal static class DeleteUserToUserCleanupResult
    {
        public static UserCleanupCommandResponse.ResultType Convert(DeleteUserCommandResponse.ResultType resultType)
        {
            // An unlisted value, such as an integer cast to the enum, throws
            // ArgumentOutOfRangeException rather than falling back to a default cleanup result.
            return resultType switch
            {
                DeleteUserCommandResponse.ResultType.Failed => UserCleanupCommandResponse.ResultType.Failed,
                DeleteUserCommandResponse.ResultType.FailedUserNotFound => UserCleanupCommandResponse.ResultType.FailedUserNotFound,
                DeleteUserCommandResponse.ResultType.FailedCurrentUserIsTheSameAsTargetUser => UserCleanupCommandResponse.ResultType.FailedCurrentUserIsTheSameAsTargetUser,
                DeleteUserCommandResponse.ResultType.FailedOnlyAdmin => UserCleanupCommandResponse.ResultType.FailedOnlyAdmin,
                DeleteUserCommandResponse.ResultType.Success => UserCleanupCommandResponse.ResultType.Success,
                _ => throw new ArgumentOutOfRangeException(nameof(resultType))
            };
        }
    }
}
