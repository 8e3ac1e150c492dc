/*
 * Handles an add-user command by passing the request's user to the user repository and turning its
 * boolean outcome into a Success or Error result. Any exception other than cancellation is logged
 * and becomes an Error response with a generic message key, so the caller gets a response instead
 * of an exception. Cancellation still reaches the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdss.database.common;
using Serilog;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Handles command requests for adding a new user
/// </summary>
internal class AddUserCommandHandler : IRequestHandler<AddUserCommandRequest, AddUserCommandResponse>
{
    private IUserRepository _userRepository;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="AddUserCommandHandler"/>
    /// </summary>
    /// <param name="userRepository"></param>
    public AddUserCommandHandler(IUserRepository userRepository)
    {
        _userRepository = userRepository;
    }
    
    /// <inheritdoc/>
    public async Task<AddUserCommandResponse> Handle(AddUserCommandRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // A false return from the repository yields Error with no ResponseKey or
            // ResponseMessage set, unlike the exception path below.
            var isSuccess = await _userRepository.Add(request.UserToAdd, cancellationToken);

            return new AddUserCommandResponse
            {
                Result = isSuccess ? HandlerResponse.ResultType.Success : HandlerResponse.ResultType.Error
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The exception goes only to the log; the response carries just the fixed key and
            // text.
            Log.Error(ex, "Failed to add user.");
            return new AddUserCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }
}
