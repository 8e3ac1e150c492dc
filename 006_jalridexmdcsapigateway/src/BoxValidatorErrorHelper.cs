/*
 * Logs any exception from a Box storage test and returns a FailedToTestStorage result whose key
 * and message name the cause. Matching runs in a fixed order of precedence. The gateway's own
 * user, group and folder not-found exceptions come first. Next come the known Box API error names.
 * Then comes the kind of request that failed, and finally a generic failure.
 */
using System;
using jalridex.mdcs.box;
using jalridex.mdcs.common;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Maps a failure from the Box validators to the test-storage key and text that names its cause;
    /// a Box API error anywhere in the chain is matched by its error name.
    /// </summary>
    internal sealed class BoxValidatorErrorHelper : IBoxValidatorErrorHelper
    {
        public StorageValidationResult HandleValidatorError(Exception e)
        {
            ServiceLogger.LogException(LoggerName.Rest, "Unable to test Box storage", e);
            var key = UiLocalizationKey.TestStorage;
            var message = UiLocalizationMessage.TestStorage;
            (string ResponseKey, string ResponseMessage) failure = e switch
            {
                BoxUserNotFoundException => (key.UserNotFound, message.UserNotFound),
                BoxGroupNotFoundException => (key.GroupNotFound, message.GroupNotFound),
                BoxFolderNotFoundException => (key.FolderNotFound, message.FolderNotFound),
                _ => FindBoxApiError(e) switch
                {
                    "invalid_grant" => (key.FailedInvalidGrant, message.FailedInvalidGrant),
                    "invalid_client" => (key.FailedInvalidClient, message.FailedInvalidClient),
                    "invalid_request" => (key.FailedInvalidRequest, message.FailedInvalidRequest),
                    "unauthorized_client" => (key.FailedUnauthorizedClient, message.FailedUnauthorizedClient),
                    "service_blocked" => (key.FailedServiceBlockedByAdministrator, message.FailedServiceBlockedByAdministrator),
                    "access_denied" => (key.FailedUserAccessDenied, message.FailedUserAccessDenied),
                    "password_reset_required" => (key.FailedUserPasswordResetRequired, message.FailedUserPasswordResetRequired),
                    _ => e switch
                    {
                        BoxItemsRequestException => (key.ItemRequestFailed, message.ItemsRequestFailed),
                        BoxUsersRequestException => (key.UsersRequestFailed, message.UsersRequestFailed),
                        BoxGroupsRequestException => (key.GroupsRequestFailed, message.GroupsRequestFailed),
                        _ => (key.Failed, message.Failed)
                    }
                }
            };

            // The Result is always FailedToTestStorage; only the key and message vary. For
            // example, an exception that wraps a BoxException named "access_denied" yields
            // FailedUserAccessDenied.
            return new StorageValidationResult
            {
                Result = StorageValidationResult.ResultType.FailedToTestStorage,
                ResponseKey = failure.ResponseKey,
                ResponseMessage = failure.ResponseMessage
            };
        }

        /// <summary>
        /// Walks from the outer exception inward and returns the name of the first BoxException
        /// met, even when that exception's Error is null. It returns null when the chain holds no
        /// BoxException. A null or unlisted name is compared case-sensitively, matches nothing, and
        /// falls through to the request-type match.
        /// </summary>
        private static string? FindBoxApiError(Exception? e)
        {
            for (; e != null; e = e.InnerException)
            {
                if (e is Box.V2.Exceptions.BoxException boxException)
                {
                    return boxException.Error?.Name;
                }
            }

            return null;
        }
    }
}
