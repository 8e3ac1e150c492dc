/*
 * Request and response contracts for user updates, user deletion and cleanup, token generation and
 * password reset. Public data contract types are what clients send or receive. The internal
 * mediator requests split a user update into separate email, full name and password steps, which
 * all answer with UpdateUserCommandResponse. Each response hides RestResponse's Result with its
 * own internal enum, and members without DataMember are not part of the data contract.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class UpdateUserCommandRequest
    {
        [DataMember] public string FullName { get; set; }
        [DataMember] public string Email { get; set; }
        [DataMember] public string CurrentPassword { get; set; }
        [DataMember] public string NewPassword { get; set; }

        /// <summary>
        /// Excluded from serialization, so the acting user is never read from the request body and
        /// has to be set on the server side.
        /// </summary>
        [IgnoreDataMember]
        internal User RequestUser { get; set; }
    }

    [DataContract]
    public sealed class UpdateUserCommandResponse : RestResponse
    {
        /// <summary>
        /// The new modifier hides the base ResultType and Result. Code holding the object as a
        /// RestResponse sees the base members, not these.
        /// </summary>
        internal new enum ResultType
        {
            Success,
            FailedEmailInvalid,
            FailedPasswordInvalid,
            FailedFullNameInvalid,
            FailedUserNotFound,
            FailedPasswordTooCommon,
            FailedInvalidUsernameOrPassword,
            FailedCannotUpdateUser
        }

        internal new ResultType Result { get; init; }
        internal User User { get; init; }
    }

    /// <summary>
    /// Changing the email requires the current password, while a full name change does not.
    /// </summary>
    internal sealed class UpdateEmailCommandRequest : IRequest<UpdateUserCommandResponse>
    {
        public User User { get; init; }
        public string CurrentPassword { get; init; }
        public string NewEmail { get; init; }
    }

    internal sealed class UpdateFullNameCommandRequest : IRequest<UpdateUserCommandResponse>
    {
        public User User { get; init; }
        public string NewFullName { get; init; }
    }

    internal sealed class UpdatePasswordCommandRequest : IRequest<UpdateUserCommandResponse>
    {
        public User User { get; init; }
        public string CurrentPassword { get; init; }
        public string NewPassword { get; init; }
    }

    /// <summary>
    /// Takes the updated user. The response pairs a JWT access token with a refresh token.
    /// </summary>
    internal sealed class GenerateTokenCommandRequest : IRequest<GenerateTokenCommandResponse>
    {
        public User UpdatedUser { get; init; }
    }

    internal sealed class GenerateTokenCommandResponse
    {
        public JwtToken JwtToken { get; init; }
        public AuthToken RefreshToken { get; init; }
    }

    /// <summary>
    /// Both ids are carried so the two can be compared. The response enum has a failure for when
    /// they are the same user.
    /// </summary>
    public sealed class UserCleanupCommandRequest
    {
        public string CurrentUserId { get; init; }
        public string ToDeleteUserId { get; init; }
    }

    [DataContract]
    public sealed class UserCleanupCommandResponse : RestResponse
    {
        /// <summary>
        /// The same outcomes as DeleteUserCommandResponse, plus a failure for deleting scan
        /// schedules.
        /// </summary>
        internal new enum ResultType
        {
            Success,
            Failed,
            FailedUserNotFound,
            FailedCurrentUserIsTheSameAsTargetUser,
            FailedOnlyAdmin,
            FailedToDeleteScanSchedules
        }

        internal new ResultType Result { get; init; }
        internal User User { get; init; }
    }

    internal sealed class DeleteUserCommandRequest : IRequest<DeleteUserCommandResponse>
    {
        public string CurrentUserId { get; init; }
        public string ToDeleteUserId { get; init; }
    }

    internal sealed class DeleteUserCommandResponse : RestResponse
    {
        internal new enum ResultType
        {
            Success,
            Failed,
            FailedUserNotFound,
            FailedCurrentUserIsTheSameAsTargetUser,
            FailedOnlyAdmin
        }

        internal new ResultType Result { get; init; }
        internal User User { get; init; }
    }

    public sealed class UserCleanupNotification : AuditNotificationBase
    {
        /// <summary>
        /// The audit notification carries the whole cleanup response, including the user and the
        /// result.
        /// </summary>
        internal UserCleanupCommandResponse AuditData { get; init; }
    }

    [DataContract]
    public sealed class ResetPasswordCommandRequest : IRequest<ResetPasswordCommandResponse>
    {
        /// <summary>
        /// Required makes both fields mandatory under data annotation validation.
        /// </summary>
        [DataMember, Required] public string SecureToken { get; set; }
        [DataMember, Required] public string NewPassword { get; set; }
    }

    [DataContract]
    public sealed class ResetPasswordCommandResponse : RestResponse
    {
        internal new enum ResultType
        {
            Success,
            FailedEmailInvalid,
            FailedPasswordInvalid,
            FailedPasswordTooCommon,
            FailedResetTokenInvalid
        }

        internal new ResultType Result { get; init; }
        internal User User { get; init; }
    }

    [DataContract]
    public sealed class RequestResetPasswordCommandResponse : RestResponse
    {
        /// <summary>
        /// The only failure is that SMTP is not enabled.
        /// </summary>
        internal new enum ResultType
        {
            Success,
            FailedSmtpNotEnabled
        }

        internal new ResultType Result { get; init; }
    }

    /// <summary>
    /// Checks a reset token on its own, without a new password.
    /// </summary>
    [DataContract]
    public sealed class ValidateResetPasswordCommandRequest : IRequest<ValidateResetPasswordCommandResponse>
    {
        [DataMember, Required] public string SecureToken { get; set; }
    }

    [DataContract]
    public sealed class ValidateResetPasswordCommandResponse : RestResponse
    {
        internal new enum ResultType
        {
            Success,
            FailedValidateTokenInvalid
        }

        internal new ResultType Result { get; init; }
    }
}
