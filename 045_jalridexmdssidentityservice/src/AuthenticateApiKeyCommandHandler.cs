/*
 * Turns a plaintext API key into an authenticated identity. It sends a GetSingleApiKeyQueryRequest
 * through the mediator to find the stored key whose decrypted value matches, then loads the key's
 * user and fetches that user's permissions from the ABAC repository. It returns the user plus a
 * claims list. Each failed check returns an Error response carrying a message and a response key,
 * and any exception inside the try is logged and turned into a generic authentication failure.
 */
using MediatR;
using Microsoft.IdentityModel.Tokens;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.singlesignon;
using Serilog;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace jalridex.mdss.identity.service;

/// <summary>
/// MediatR handler for AuthenticateApiKeyCommandRequest; it is a consumer of
/// GetSingleApiKeyQueryHandler, reached only through _mediator.
/// </summary>
internal class AuthenticateApiKeyCommandHandler : IRequestHandler<AuthenticateApiKeyCommandRequest, AuthenticateApiKeyCommandResponse>
{
    private IAbacRepository _abacRepository;
    private readonly IMediator _mediator;
    private readonly IUserRepository _userRepository;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public AuthenticateApiKeyCommandHandler(IMediator mediator, IUserRepository userRepository, IEventBusTenantProvider eventBusTenantProvider, IAbacRepository AbacRepository)
    {
        _abacRepository = AbacRepository;
        _mediator = mediator;
        _userRepository = userRepository;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    public async Task<AuthenticateApiKeyCommandResponse> Handle(AuthenticateApiKeyCommandRequest request, CancellationToken cancellationToken)
    {
        // This check sits outside the try, so a token already cancelled on entry throws to the
        // caller; a cancellation raised later inside the try is caught by the general catch and
        // reported as "Authentication failed".
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // Blank keys are rejected here, before the lookup, which would otherwise load and
            // decrypt every stored key.
            if (string.IsNullOrWhiteSpace(request.ApiKey))
            {
                return new AuthenticateApiKeyCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "API key is required",
                    ResponseKey = "REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_API_KEY_REQUIRED"
                };
            }

            // Get the API key and its associated scope
            var getApiKeyResponse = await _mediator.Send(new GetSingleApiKeyQueryRequest
            {
                Input = request.ApiKey,
                QueryToCall = ApiKeyQueryType.QueryByDecryptedValue
            }, cancellationToken);

            // A null ApiKey makes the ?. comparison yield null, which is not User, so it is
            // rejected too; this guarantees ApiKey is non-null for the dereferences below.
            if (getApiKeyResponse.Result != HandlerResponse.ResultType.Success || getApiKeyResponse.ApiKey?.Type != ApiKeyType.User)
            {
                return new AuthenticateApiKeyCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "Invalid API key",
                    ResponseKey = "REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_API_KEY_INVALID"
                };
            }

            // Get the user associated with the API key
            var user = await _userRepository.GetById(getApiKeyResponse.ApiKey.UserId, cancellationToken);
            // The key exists but its UserId no longer resolves to a user.
            if (user == null)
            {
                Log.Warning("User not found for API key");
                return new AuthenticateApiKeyCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "User does not exist",
                    ResponseKey = "REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_USER_DOES_NOT_EXIST"
                };
            }

            // Create claims
            var claims = new List<Claim>
            {
                new(ClaimTypes.NameIdentifier, user.Id),
                new(ClaimTypes.Email, user.Email),
                new(ClaimTypes.Role, user.Role.ToString()),
                new("scope", getApiKeyResponse.ApiKey.Scope.ToString()),
                new("AuthProvider", "98") // Special marker for API key authentication
            };

            // Add tenant ID claim if available
            if (!string.IsNullOrWhiteSpace(_eventBusTenantProvider.TenantId))
            {
                // The tenant claim is added only when the provider holds a non-blank tenant id;
                // otherwise the claims list has no TenantId entry.
                claims.Add(new Claim("TenantId", _eventBusTenantProvider.TenantId));
            }

            // Each permission string becomes its own "permission" claim, so three permissions add
            // three claims, and repeated strings are not collapsed.
            var permissions = await _abacRepository.GetAllUserPermissions(user.Id, cancellationToken);
            foreach(var permission in permissions)
            {
                claims.Add(new Claim("permission", permission));
            }

            // The success path sets only User and Claims; Result, ResponseMessage and ResponseKey
            // keep whatever values HandlerResponse initialises them to.
            return new AuthenticateApiKeyCommandResponse
            {
                User = new AuthenticatedUserDto
                {
                    UserId = user.Id,
                    Email = user.Email,
                    Role = user.Role.ToString()
                },
                Claims = claims
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error authenticating with API key");
            return new AuthenticateApiKeyCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Authentication failed",
                ResponseKey = "REST_API_MSG_REQUEST_AUTHENTICATION_FAILED"
            };
        }
    }
}
