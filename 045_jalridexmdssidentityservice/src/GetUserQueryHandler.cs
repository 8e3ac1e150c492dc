/*
 * Answers single-user queries by choosing one private method from the request's QueryToCall. All
 * but the IsAnyUserInDb query validate the input string before calling the user repository. Any
 * exception is logged and returned as a generic error response. That includes a validation
 * failure, an unknown query kind, and a cancellation raised after the first check.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.identity.service;

internal sealed class GetUserQueryHandler
    : IRequestHandler<GetUserQueryRequest, GetUserQueryResponse>
{
    private IUserRepository _userRepository;

    public GetUserQueryHandler(IUserRepository userRepository) =>
        _userRepository = userRepository;

    public async Task<GetUserQueryResponse> Handle(
        GetUserQueryRequest request,
        CancellationToken cancellationToken
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // Only the field that matches the query kind is set, and the others keep their
            // defaults. For example, a GetById response has IsOnlyLocalAdmin false. An unmatched
            // kind throws, and the catch below turns that into the error response.
            return request.QueryToCall switch
            {
                QueryToCall.GetByUsernameOrEmail => new() { User = await GetUserByUsernameOrEmailQuery(request.Input, cancellationToken) },
                QueryToCall.GetLocalByUsernameOrEmail => new() { User = await GetLocalUserByUsernameOrEmailQuery(request.Input, cancellationToken) },
                QueryToCall.GetById => new() { User = await GetUserById(request.Input, cancellationToken) },
                QueryToCall.IsOnlyLocalAdmin => new() { IsOnlyLocalAdmin = await IsTheOnlyLocalAdmin(request.Input, cancellationToken) },
                QueryToCall.IsAnyUserInDb => new() { IsAnyUserInDb = await IsAnyUserInDb(cancellationToken) },
                QueryToCall.GetBySsoId => new() { User = await GetUserBySsoId(request.Input, cancellationToken) },

                _ => throw new ArgumentOutOfRangeException(nameof(request)),
            };
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Failed to get user.");
            return new()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred",
            };
        }
    }

    private async Task<User?> GetUserById(string userId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A null, empty or whitespace id throws ArgumentNullException, which Handle turns into the
        // error response.
        ValidateUserId(userId);

        User? user = await _userRepository.GetById(userId, cancellationToken);

        return user;
    }

    private async Task<User?> GetUserByUsernameOrEmailQuery(string input, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ValidateUsernameOrEmail(input);

        User? user = await _userRepository.GetByUserName(input, cancellationToken);

        // The username is tried first, and the email is searched only when no user has that
        // username. So a username match wins even if a different user has that text as their
        // email.
        user ??= await _userRepository.GetByEmail(input, cancellationToken);

        return user;
    }

    private async Task<bool> IsTheOnlyLocalAdmin(string userId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ValidateUserId(userId);

        User? user = await _userRepository.GetById(userId, cancellationToken);

        // A missing user, or a user with any other role, gives false without querying the
        // administrators.
        if (user?.Role != UserRole.Administrator)
        {
            return false;
        }

        IEnumerable<User> adminUsers = await _userRepository.GetAllWithRole(UserRole.Administrator, cancellationToken);

        // This counts every administrator the repository returns for the role. If the user is the
        // only one, the count is 1 and the result is true; a count of 0 also gives true.
        return adminUsers.Count() <= 1;
    }

    private async Task<bool> IsAnyUserInDb(CancellationToken cancellationToken = default)
    {
        // There is no input to validate here. The token is only passed on to the repository.
        bool result = await _userRepository.Any(cancellationToken);

        return result;
    }

    private async Task<User?> GetUserBySsoId(string ssoUserId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ValidateSsoUserId(ssoUserId);

        User? user = await _userRepository.GetBySsoId(ssoUserId, cancellationToken);

        return user;
    }

    private async Task<User?> GetLocalUserByUsernameOrEmailQuery(string input, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ValidateUsernameOrEmail(input);

        User? user = await _userRepository.GetLocalByUserName(input, cancellationToken);

        // Same username-then-email order as the general lookup, but using the repository's
        // local-user methods.
        user ??= await _userRepository.GetLocalByEmail(input, cancellationToken);

        return user;
    }

    /// <summary>
    /// The three validators share one rule: null, empty or whitespace input throws
    /// ArgumentNullException naming the parameter.
    /// </summary>
    private static void ValidateUsernameOrEmail(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            throw new ArgumentNullException(nameof(input));
        }
    }

    private static void ValidateUserId(string userId)
    {
        if (string.IsNullOrWhiteSpace(userId))
        {
            throw new ArgumentNullException(nameof(userId));
        }
    }

    private static void ValidateSsoUserId(string ssoUserId)
    {
        if (string.IsNullOrWhiteSpace(ssoUserId))
        {
            throw new ArgumentNullException(nameof(ssoUserId));
        }
    }
}
