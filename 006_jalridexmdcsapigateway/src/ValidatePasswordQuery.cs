/*
 * Checks the password of the user named in the injected authentication parameters. It rejects
 * blank input, looks the user up by user name, and stops with a wait-time response if the account
 * is temporarily disabled. Otherwise it compares the password hash and, on a match, resets the
 * login delay. Blank input, an unknown user and a wrong password all raise the same exception.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

internal sealed class ValidatePasswordQuery : IValidatePasswordQuery
{
    private readonly IUserProvider _userProvider;
    private readonly IValidateUserHelper _validateUserHelper;
    private readonly ILoginDelayHandler _loginDelayHandler;
    /// <summary>
    /// Credentials come from this injected object, so Execute takes no arguments and each instance
    /// checks one fixed user name and password.
    /// </summary>
    private readonly AuthenticateUserParameters _authenticateUserParameters;

    public ValidatePasswordQuery(
        IUserProvider userProvider,
        AuthenticateUserParameters authenticateUserParameters,
        IValidateUserHelper validateUserHelper,
        ILoginDelayHandler loginDelayHandler)
    {
        _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
        _authenticateUserParameters = authenticateUserParameters ?? throw new ArgumentNullException(nameof(authenticateUserParameters));
        _validateUserHelper = validateUserHelper ?? throw new ArgumentNullException(nameof(validateUserHelper));
        _loginDelayHandler = loginDelayHandler ?? throw new ArgumentNullException(nameof(loginDelayHandler));
    }
    
    /// <exception cref="InvalidUserNameOrPasswordException"/>
    /// <exception cref="OperationCanceledException"/>
    public async Task<ValidatePasswordDto> Execute(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (_authenticateUserParameters.UserName.IsNullOrWhiteSpace() ||
            _authenticateUserParameters.Password.IsNullOrWhiteSpace())
        {
            throw new InvalidUserNameOrPasswordException();
        }

        var user = await _userProvider.GetByUserName(_authenticateUserParameters.UserName, cancellationToken)
                                      .ConfigureAwait(false) ?? throw new InvalidUserNameOrPasswordException();

        // The lockout check runs before the hash comparison, so while the account is disabled the
        // password is not checked at all, and even a correct password gets the wait-time response.
        if (_loginDelayHandler.IsAccountTemporarilyDisabled(user))
        {
            return GetWaitTimeToTryAgain(_loginDelayHandler.GetWaitTime(user));
        }

        var hashesAreEqual = await _validateUserHelper.DoesPasswordHashMatch(user, _authenticateUserParameters.Password, cancellationToken)
                                                      .ConfigureAwait(false);

        if (!hashesAreEqual)
        {
            throw new InvalidUserNameOrPasswordException();
        }

        // The delay is reset only after a successful match; no other path in this method changes
        // it.
        await _loginDelayHandler.ResetLoginDelayTime(user, cancellationToken).ConfigureAwait(false);

        return new ValidatePasswordDto
        {
            Result = ValidatePasswordDto.ResultType.Success,
            ResponseKey = "REST_API_MSG_PASSWORD_VALIDATION_SUCCESS",
            ResponseMessage = "Successfully validated password"
        };
    }

    /// <summary>
    /// The wait-time dictionary from the delay handler is passed through unchanged as message
    /// parameters for the response key's text.
    /// </summary>
    private static ValidatePasswordDto GetWaitTimeToTryAgain(Dictionary<string, string> waitTimeDict)
    {
        return new ValidatePasswordDto
        {
            Result = ValidatePasswordDto.ResultType.FailedTooManyValidationAttempts,
            ResponseKey = "REST_API_MSG_PASSWORD_VALIDATION_FAILED_TRY_AGAIN",
            ResponseMessage = "Your account has been disabled because of too many failed attempts. Please try again",
            ResponseMessageParams = waitTimeDict
        };
    }
}
