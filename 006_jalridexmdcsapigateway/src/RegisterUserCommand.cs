/*
 * Registers a user by running the injected add-user command and, only when that add succeeds,
 * publishing a new-user event for the created account. The add command's result goes back to the
 * caller unchanged, whether it succeeded or failed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class RegisterUserCommand :
        IRegisterUserCommand
    {
        private readonly RegisterUserParameters _registerUserParameters;
        private readonly INewUserRequestHelper _newUserRequestHelper;
        private readonly IAddUserCommand _addUserCommand;

        public RegisterUserCommand(RegisterUserParameters registerUserParameters, INewUserRequestHelper newUserRequestHelper, IAddUserCommand addUserCommand)
        {
            _registerUserParameters = registerUserParameters ?? throw new ArgumentNullException(nameof(registerUserParameters));
            _newUserRequestHelper = newUserRequestHelper ?? throw new ArgumentNullException(nameof(newUserRequestHelper));
            _addUserCommand = addUserCommand ?? throw new ArgumentNullException(nameof(addUserCommand));
        }

        public async Task<RegisterUserDto> Execute(CancellationToken cancellationToken = default)
        {
            var addUserResult = await _addUserCommand.Execute(cancellationToken).ConfigureAwait(false);

            if (addUserResult.Result == RegisterUserDto.ResultType.Success)
            {
                // The id comes from the add result, while the name, email and user name come from
                // the request parameters. It passes false, false and null where the role-update
                // command passes true, true and the acting user's id.
                await _newUserRequestHelper.PublishNewUserEvent(addUserResult.User.Id, _registerUserParameters.FullName, _registerUserParameters.Email, _registerUserParameters.UserName, false, false, null, cancellationToken).ConfigureAwait(false);
            }

            return addUserResult;
        }
    }
}
