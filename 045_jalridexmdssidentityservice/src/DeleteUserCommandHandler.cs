/*
 * Handles a delete-user command by asking the user repository to delete the user with the given id
 * and turning its boolean result into Success or Error. Unlike the add handler, exceptions from
 * the repository are not caught here and reach the caller.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdss.database.common;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Handler for the Delete User Command
/// </summary>
internal sealed class DeleteUserCommandHandler : IRequestHandler<DeleteUserCommandRequest, DeleteUserCommandResponse>
{
    private IUserRepository _userRepository;

    /// <summary>
    ///     Initializes a new instance of the <see cref="DeleteUserCommandHandler" />
    /// </summary>
    /// <param name="userRepository"></param>
    public DeleteUserCommandHandler(IUserRepository userRepository)
    {
        _userRepository = userRepository;
    }

    /// <inheritdoc />
    public async Task<DeleteUserCommandResponse> Handle(DeleteUserCommandRequest request, CancellationToken cancellationToken)
    {
        // Checking cancellation before the repository call means an already cancelled request
        // throws OperationCanceledException without touching the database.
        cancellationToken.ThrowIfCancellationRequested();
        var isSuccess = await _userRepository.Delete(request.ToDeleteUserId, cancellationToken);
        // A false result sets only Result; no ResponseKey or message is filled in.
        if (!isSuccess)
        {
            return new DeleteUserCommandResponse
            {
                Result = HandlerResponse.ResultType.Error
            };
        }

        return new DeleteUserCommandResponse
        {
            Result = HandlerResponse.ResultType.Success
        };
    }
}
