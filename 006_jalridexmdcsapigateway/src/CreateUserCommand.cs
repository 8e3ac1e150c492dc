/*
 * Creates a user account with a chosen role in two stages: the injected add-user command creates
 * the account, then the role is written onto the stored record. The role string is parsed before
 * anything is added, so an unrecognised role ends the call without creating an account. Failure
 * results from the add command are translated into the matching CreateUserDto result with its own
 * response key and message. On success, UpdateRole looks the new account up by user name and sets
 * its role.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class
        CreateUserCommand : ICreateUserCommand
    {
        private readonly IUserProvider _userProvider;
        private readonly IAddUserCommand _addUserCommand;
        /// <summary>
        /// Supplies the role string and the user name used to find the account once it has been
        /// added.
        /// </summary>
        private readonly CreateUserParameters _createUserParameters;

        /// <summary>
        /// Each dependency is required and a null one throws ArgumentNullException, so Execute
        /// never checks them again.
        /// </summary>
        public CreateUserCommand(CreateUserParameters createUserParameters, IUserProvider userProvider, IAddUserCommand addUserCommand)
        {
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
            _addUserCommand = addUserCommand ?? throw new ArgumentNullException(nameof(addUserCommand));
            _createUserParameters = createUserParameters ?? throw new ArgumentNullException(nameof(createUserParameters));
        }

        public async Task<CreateUserDto> Execute(CancellationToken cancellationToken = default)
        {
            // An already cancelled token stops the call before the role is parsed or any account
            // is written.
            cancellationToken.ThrowIfCancellationRequested();

            // Convert string user role to UserRole enum
            if (!EnumParser.TryParse<UserRole>(_createUserParameters.Role, out var userRole))
            {
                // Cannot parse role
                return new CreateUserDto
                {
                    Result = CreateUserDto.ResultType.FailedCannotParseRole,
                    ResponseMessage = "Cannot parse user role.",
                    ResponseKey = "REST_API_MSG_ADD_NEW_USER_FAILED_CANNOT_PARSE_ROLE"
                };
            }

            // Add new user
            var addUserResult = await _addUserCommand.Execute(cancellationToken).ConfigureAwait(false);
            // Each RegisterUserDto failure maps one to one onto the CreateUserDto result of the
            // same name, so callers see the same outcome with create-specific response texts.
            switch (addUserResult.Result)
            {
                case RegisterUserDto.ResultType.FailedUserNameUsed:
                    return new CreateUserDto
                    {
                        Result = CreateUserDto.ResultType.FailedUserNameUsed,
                        ResponseKey = "REST_API_MSG_ADD_NEW_USER_FAILED_USER_NAME_USED",
                        ResponseMessage = "This username has already been used"
                    };
                case RegisterUserDto.ResultType.FailedEmailUsed:
                    return new CreateUserDto
                    {
                        Result = CreateUserDto.ResultType.FailedEmailUsed,
                        ResponseKey = "REST_API_MSG_ADD_NEW_USER_FAILED_EMAIL_USED",
                        ResponseMessage = "This email has already been used"
                    };
                case RegisterUserDto.ResultType.FailedPasswordTooCommon:
                    return new CreateUserDto
                    {
                        Result = CreateUserDto.ResultType.FailedPasswordTooCommon,
                        ResponseKey = "REST_API_MSG_ADD_NEW_USER_FAILED_PASSWORD_TOO_COMMON",
                        ResponseMessage = "The password you have provided is too easy to guess. Please enter a stronger password"
                    };
                case RegisterUserDto.ResultType.FailedCannotCreateUser:
                    return new CreateUserDto
                    {
                        Result = CreateUserDto.ResultType.FailedCannotCreateUser,
                        ResponseKey = "REST_API_MSG_ADD_NEW_USER_FAILED_CANNOT_CREATE_USER",
                        ResponseMessage = "Failed to add new user account. Please try again later"
                    };
                // The role is set only after the add has succeeded; the add result's User is not
                // read here, which is why UpdateRole finds the account again by user name.
                case RegisterUserDto.ResultType.Success:
                    var createUserResult = await UpdateRole(userRole, cancellationToken).ConfigureAwait(false);
                    return createUserResult;
            }

            // Reached only when the add command returns a result value that none of the five cases
            // handle.
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Reads the stored account by the requested user name, writes the parsed role to it by id,
        /// and returns Success with the account that was read.
        /// </summary>
        private async Task<CreateUserDto> UpdateRole(UserRole userRole, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var createdUser = await _userProvider.GetByUserName(_createUserParameters.UserName, cancellationToken).ConfigureAwait(false);
            // The role is applied as a separate update, so a failure here happens after the
            // account already exists.
            await _userProvider.Update(createdUser.Id, UserUpdateDefinitions.Role(userRole), cancellationToken).ConfigureAwait(false);

            return new CreateUserDto
            {
                Result = CreateUserDto.ResultType.Success,
                ResponseKey = "REST_API_MSG_ADD_NEW_USER_SUCCESS",
                ResponseMessage = "New user account was successfully created",
                User = createdUser
            };
        }
    }
}
