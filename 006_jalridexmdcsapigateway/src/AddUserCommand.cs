/*
 * Registers a new account from the request: it picks the role, checks the user name, email and
 * password in that order, hashes the password and stores the user through the user provider. The
 * first check that fails returns a RegisterUserDto with its own result type, key and message, and
 * nothing after it runs. The first account ever created becomes an administrator. Every later
 * account gets role None, which AuthenticateUserCommand refuses as not activated.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway;

internal sealed class AddUserCommand : IAddUserCommand
{
    /// <summary>
    /// Holds the raw registration input; the plain password is read from here for the
    /// common-password check and for hashing, and is never set on the User.
    /// </summary>
    private readonly RegisterUserParameters _registerUserParameters;
    private readonly IUserProvider          _userProvider;
    private readonly IValidateUserHelper    _validateUserHelper;

    public AddUserCommand(RegisterUserParameters registerUserParameters,
                          IUserProvider          userProvider,
                          IValidateUserHelper    validateUserHelper)
    {
        // A null dependency fails at construction with ArgumentNullException naming the parameter,
        // rather than later inside Execute.
        _userProvider         = userProvider         ?? throw new ArgumentNullException(nameof(userProvider));
        _registerUserParameters = registerUserParameters ?? throw new ArgumentNullException(nameof(registerUserParameters));
        _validateUserHelper   = validateUserHelper   ?? throw new ArgumentNullException(nameof(validateUserHelper));
    }

    public async Task<RegisterUserDto> Execute(CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();

        // With an empty user store, Any returns false and the new user gets Administrator; once
        // any user exists, has is true and the role is None.
        bool        has       = await _userProvider.Any(cancellationToken).ConfigureAwait(false);
        UserRole       role      = has ? UserRole.None : UserRole.Administrator;
        User        user      = CreateUser(role);

        // Because of this order, a request that repeats both a used name and a used email reports
        // only FailedUserNameUsed.
        bool isUserNameUsed = await _validateUserHelper.IsUserNameUsed(user, cancellationToken).ConfigureAwait(false);
        if (isUserNameUsed)
        {
            return new RegisterUserDto
            {
                Result          = RegisterUserDto.ResultType.FailedUserNameUsed,
                ResponseKey     = "REST_API_MSG_REGISTER_FAILED_USER_NAME_USED",
                ResponseMessage = "This username has already been used"
            };
        }

        bool isEmailUsed = await _validateUserHelper.IsEmailUsed(user.Email, cancellationToken).ConfigureAwait(false);
        if (isEmailUsed)
        {
            return new RegisterUserDto
            {
                Result          = RegisterUserDto.ResultType.FailedEmailUsed,
                ResponseKey     = "REST_API_MSG_REGISTER_FAILED_EMAIL_USED",
                ResponseMessage = "This email address has already been used"
            };
        }

        bool isPasswordCommon = await _validateUserHelper.IsPasswordCommon(_registerUserParameters.Password, cancellationToken).ConfigureAwait(false);
        if (isPasswordCommon)
        {
            return new RegisterUserDto
            {
                Result          = RegisterUserDto.ResultType.FailedPasswordTooCommon,
                ResponseKey     = "REST_API_MSG_REGISTER_FAILED_PASSWORD_TOO_COMMON",
                ResponseMessage = "The password you have provided is too easy to guess. Please enter a stronger password"
            };
        }

        // Hashing runs only after all three checks pass; the user had no hash or salt until here.
        Password passwordHash = _validateUserHelper.CreatePasswordHash(_registerUserParameters.Password);
        user.PasswordHash = passwordHash.Hash;
        user.PasswordSalt = passwordHash.Salt;

        bool addUserResult = await _userProvider.Add(user, cancellationToken).ConfigureAwait(false);
        // A false result from Add becomes FailedCannotCreateUser rather than an exception.
        if (!addUserResult)
        {
            return new RegisterUserDto
            {
                Result          = RegisterUserDto.ResultType.FailedCannotCreateUser,
                ResponseKey     = "REST_API_MSG_REGISTER_FAILED_CANNOT_CREATE_USER",
                ResponseMessage = "Failed to add new user account. Please try again later"
            };
        }

        // The returned User is the object that was stored, with the role, hash and salt set above.
        return new RegisterUserDto
        {
            Result          = RegisterUserDto.ResultType.Success,
            ResponseKey     = "REST_API_MSG_REGISTER_USER_SUCCESS",
            ResponseMessage = "Your account was successfully created",
            User            = user
        };
    }

    private User CreateUser(UserRole role)
    {
        var user = new User
        {
            FullName        = _registerUserParameters.FullName,
            UserName        = _registerUserParameters.UserName,
            Email           = _registerUserParameters.Email,
            AccountSecurity = new AccountSecurity(),
            Role            = role
        };

        return user;
    }
}
