/*
 * Turns the principal of the current HTTP request into a stored application user. Handle reads
 * user claims from the principal's first identity and the provider and token claims from its last.
 * It chooses the identifier and role claims by provider and picks a role with GetRoleClaim;
 * GetUpdatedUser then refreshes an existing user, or Handle adds a new one. Every failure inside
 * the try becomes a response rather than an exception: SsoAuthPropertiesException maps to
 * InvalidSsoProperties and anything else to AnErrorHasOccurred.
 */
using System.Security.Claims;
using MediatR;
using Microsoft.AspNetCore.Http;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using Serilog;

namespace jalridex.mdss.singlesignon;

public class AuthenticateCommandHandler : IRequestHandler<AuthenticateCommandRequest, AuthenticateCommandResponse>
{
    private readonly IUserProvider _userProvider;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public AuthenticateCommandHandler(IUserProvider userProvider, IHttpContextAccessor httpContextAccessor)
    {
        _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
        _httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
    }

    public async Task<AuthenticateCommandResponse> Handle(AuthenticateCommandRequest request, CancellationToken cancellationToken)
    {
        // Cancellation here is outside the try, so it propagates; a cancellation thrown later,
        // inside the try, is caught and returned as AnErrorHasOccurred.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // With a single identity both lookups return the same one; with no HttpContext both
            // are null.
            var userIdentity = _httpContextAccessor.HttpContext?.User.Identities.FirstOrDefault();
            var userCustomIdentity = _httpContextAccessor.HttpContext?.User.Identities.LastOrDefault();
            if (userIdentity == null || userCustomIdentity == null)
            {
                // This is a plain SsoException, not the properties subclass, so this case ends in
                // the general catch.
                throw new SsoException("User claims are invalid");
            }

            var authProviderClaim = userCustomIdentity.Claims.FirstOrDefault(o => o.Type == "AuthProvider") ?? throw new SsoAuthPropertiesException("Provider not found");
            var securityTokenClaim = userCustomIdentity.Claims.FirstOrDefault(o => o.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/userdata") ?? throw new SsoAuthPropertiesException("Token not found");
            // Parsing is case-insensitive, so "okta" parses; an unknown name throws
            // ArgumentException, which is reported as AnErrorHasOccurred rather than
            // InvalidSsoProperties.
            var provider = Enum.Parse<SingleSignOnProvider>(authProviderClaim.Value, true);
            // Azure identifies the user by object identifier, Auth0 and Okta by name identifier;
            // any other provider value is rejected.
            var userIdentifierClaim = provider switch
            {
                SingleSignOnProvider.Azure => userIdentity.Claims.FirstOrDefault(o => o.Type == "http://schemas.microsoft.com/identity/claims/objectidentifier") ?? throw new SsoAuthPropertiesException("User identifier not found"),
                SingleSignOnProvider.Auth0 => userIdentity.Claims.FirstOrDefault(o => o.HasClaimType("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")) ?? throw new SsoAuthPropertiesException("User identifier not found"),
                SingleSignOnProvider.Okta => userIdentity.Claims.FirstOrDefault(o => o.HasClaimType("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")) ?? throw new SsoAuthPropertiesException("User identifier not found"),
                _ => throw new SsoAuthPropertiesException("Provider not supported")
            };

            // Okta supplies roles as groups claims; Auth0, Azure and any other provider use the
            // standard role claim type.
            var rolesClaim = provider switch
            {
                SingleSignOnProvider.Auth0 => userIdentity.Claims.Where(o => o.HasClaimType("http://schemas.microsoft.com/ws/2008/06/identity/claims/role")),
                SingleSignOnProvider.Okta => userIdentity.Claims.Where(o => o.HasClaimType("groups")),
                _ => userIdentity.Claims.Where(o => o.HasClaimType("http://schemas.microsoft.com/ws/2008/06/identity/claims/role"))
            };

            // The list is built once, so GetRoleClaim's Any and First calls do not re-run the
            // filter.
            var roleClaim = GetRoleClaim(rolesClaim.ToList());

            if (roleClaim == null)
                throw new SsoAuthPropertiesException("Role not found");

            // The email claim is required for both new and existing users.
            var emailClaim = userIdentity.Claims.FirstOrDefault(o => o.HasClaimType("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")) ?? throw new SsoAuthPropertiesException("Email not found");
            // The role name is matched case-insensitively here, but GetRoleClaim has already
            // required an exact-case Administrator or ReadOnlyAdministrator.
            var resultParse = Enum.TryParse(typeof(UserRole), roleClaim.Value, true, out var role);
            // role is the boxed enum value; it is cast back to UserRole when the user is built or
            // updated.
            if (!resultParse || role == null)
            {
                throw new SsoAuthPropertiesException("Role not found");
            }

            // Returns null only when no user is stored under this identifier, which triggers the
            // add below.
            var user = await GetUpdatedUser(userIdentifierClaim, userIdentity, emailClaim, role, cancellationToken);

            if (user == null)
            {
                // The identity name fills both UserName and FullName, and the identifier claim
                // becomes the Id.
                user = new User
                {
                    Id = userIdentifierClaim.Value,
                    Email = emailClaim.Value,
                    UserName = userIdentity.Name,
                    FullName = userIdentity.Name,
                    Role = (UserRole)role
                };

                await _userProvider.Add(user, cancellationToken).ConfigureAwait(false);
            }

            // The token returned is the userdata claim value from the last identity, passed
            // through unchanged.
            return new AuthenticateCommandResponse
            {
                Result = AuthenticateCommandResponse.ResultType.Success,
                User = user,
                SecurityToken = securityTokenClaim.Value,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request"
            };
        }
        catch (SsoAuthPropertiesException e)
        {
            Log.Error(e, "({libraryName}) One or multiple SSO properties failed to initialize", LoggerName.Jalridex_Mdss);
            return new AuthenticateCommandResponse
            {
                Result = AuthenticateCommandResponse.ResultType.InvalidSsoProperties,
                ResponseKey = "REST_API_MSG_INVALID_SSO_PROPERTIES",
                ResponseMessage = "One or multiple SSO properties failed to initialize"
            };
        }
        catch (Exception e)
        {
            Log.Error(e, "({libraryName}) SSO Authentication failed", LoggerName.Jalridex_Mdss);
            return new AuthenticateCommandResponse
            {
                Result = AuthenticateCommandResponse.ResultType.AnErrorHasOccurred,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    /// <summary>
    /// Loads the user by identifier and writes back only when user name, full name, email or role
    /// differs, as judged by UserComparer, which ignores Id. For example, a stored email that
    /// differs from the claim's email triggers one Update with all four fields set from the claims;
    /// an identical user causes no write.
    /// </summary>
    private async Task<User?> GetUpdatedUser(Claim userIdentifierClaim, ClaimsIdentity userIdentity, Claim emailClaim, object role, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var currentUser = await _userProvider.GetById(userIdentifierClaim.Value, cancellationToken).ConfigureAwait(false);
        if (currentUser == null)
            return currentUser;

        var userComparer = new UserComparer();
        var newUser = new User
        {
            UserName = userIdentity.Name,
            FullName = userIdentity.Name,
            Email = emailClaim.Value,
            Role = (UserRole)role
        };

        if (!userComparer.Equals(currentUser, newUser))
        {
            currentUser.UserName = userIdentity.Name;
            currentUser.Email = emailClaim.Value;
            currentUser.FullName = userIdentity.Name;
            currentUser.Role = (UserRole)role;
            await _userProvider.Update(currentUser.Id, UserUpdateDefinitions.SsoUserProperties(currentUser), cancellationToken).ConfigureAwait(false);
        }

        return currentUser;
    }

    /// <summary>
    /// Administrator wins over ReadOnlyAdministrator when both are present; any other value is ignored, and null means no
    /// usable role.
    /// </summary>
    private static Claim? GetRoleClaim(IReadOnlyCollection<Claim> rolesClaim)
    {
        // Ordinal, case-sensitive match, so "administrator" does not count.
        if (rolesClaim.Any(o => string.Equals(o.Value, nameof(UserRole.Administrator))))
        {
            // When several claims match, the first one is returned.
            return rolesClaim.First(o => string.Equals(o.Value, nameof(UserRole.Administrator)));
        }

        if (rolesClaim.Any(o => string.Equals(o.Value, nameof(UserRole.ReadOnlyAdministrator))))
        {
            return rolesClaim.First(o => string.Equals(o.Value, nameof(UserRole.ReadOnlyAdministrator)));
        }

        return null;
    }
}
