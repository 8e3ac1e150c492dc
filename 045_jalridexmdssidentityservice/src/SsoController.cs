/*
 * Serves single sign-on for the identity service: it starts an OpenID Connect challenge or a SAML
 * redirect, consumes the SAML response, and exchanges the resulting identity for a JWT access
 * token and refresh token stored as cookies. Every lookup and token operation is a MediatR
 * request; the controller only chooses the query, checks the result and maps it to an HTTP
 * response. State passes between steps through HttpContext.User and the five token cookies written
 * after a SAML login, which the user, refresh and logout endpoints later read back. Login failures
 * redirect to the configured base URL instead of returning an error body.
 */
namespace jalridex.mdss.identity.service;

using System.Security.Claims;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.MvcCore;
using MediatR;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.singlesignon;
using Serilog;

/// <summary>
/// Login, user, refreshToken and logout sit under api/Sso, while the SAML callback uses its own
/// absolute routes.
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class SsoController(
	IMediator mediator,
	IAuditorFactory auditorFactory,
	IAuthTokenHelper authTokenHelper,
	ISaml2SettingsFactory saml2SettingsFactory,
	ITenantProvider tenantProvider,
	IManagedAesFactory managedAesFactory)
	: ControllerBase
{
	private readonly IMediator mediator = mediator;
	private readonly IAuthTokenHelper authTokenHelper = authTokenHelper;
	/// <summary>
	/// The auditor is created once per controller instance and is shared by the login and logout
	/// paths.
	/// </summary>
	private readonly IAuthenticationAuditor _authenticationAuditor = auditorFactory.CreateAuthenticationAuditor();
	/// <summary>
	/// A null for either of these two factories fails construction with ArgumentNullException
	/// rather than failing at first use.
	/// </summary>
	private readonly ISaml2SettingsFactory _saml2SettingsFactory = saml2SettingsFactory ?? throw new ArgumentNullException(nameof(saml2SettingsFactory));
	private readonly IManagedAesFactory _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
	private readonly ITenantProvider tenantProvider = tenantProvider;

	/// <summary>
	/// Starts an interactive login. The provider and type query strings narrow the SSO config
	/// lookup. An OIDC config yields a challenge against a per-tenant scheme, and a SAML config
	/// yields a redirect built by the SAML login command.
	/// </summary>
	[HttpGet("login")]
	[AllowAnonymous]
	[ApiExplorerSettings(IgnoreApi = true)]
	public async Task<IActionResult> Login(
		[FromQuery] string returnUrl = "/",
		[FromQuery] string? ssoProvider = null,
		[FromQuery] string? ssoType = null,
		CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// Any non-local returnUrl is replaced by "/", so the eventual target is the configured
		// base URL plus a local path.
		if (!this.Url.IsLocalUrl(returnUrl))
		{
			returnUrl = "/";
		}

		// The tenant id stays null unless multi-tenant mode is on; it feeds the scheme name and
		// the SAML command.
		string? currentTenantId = null;
		if (EnvironmentVariable.MultiTenantEnabled)
		{
			currentTenantId = tenantProvider.TenantId;
		}

		var getSsoConfigResponse =
			await this.GetLoginSsoConfig(ssoProvider, ssoType, cancellationToken);
		// A failed lookup, a missing config and a disabled config all produce the same 400.
		if (getSsoConfigResponse.Result != GetSsoConfigQueryResponse.ResultType.Success ||
			getSsoConfigResponse.SsoConfig is not { IsEnabled: true })
		{
			return this.BadRequest("Missing SSO Configuration.");
		}

		try
		{
			switch (getSsoConfigResponse.SsoConfig.SsoType)
			{
				case SingleSignOnType.OpenIdConnect:
					// With tenant t1 and provider P this gives "oidc:t1:P", and with multi-tenancy
					// off it gives "oidc::P". ASP.NET Core throws if no handler is registered
					// under that exact name.
					var authenticationScheme =
						$"oidc:{currentTenantId ?? string.Empty}:{getSsoConfigResponse.SsoConfig.SsoProvider}";

					// After the external login the user lands on BaseUrl followed by the local
					// returnUrl; for example, base B and "/a" give "B/a".
					var authenticationProperties = new AuthenticationProperties
					{
						RedirectUri = getSsoConfigResponse.SsoConfig.BaseUrl + returnUrl
					};

					return new ChallengeResult(authenticationScheme, authenticationProperties);
				case SingleSignOnType.Saml2:
					var loginSamlUserCommandResponse = await mediator.Send(new LoginSamlUserCommandRequest
					{
						SsoConfig = getSsoConfigResponse.SsoConfig,
						ReturnUrl = returnUrl,
						TenantId = currentTenantId
					}, cancellationToken);

					// A failed SAML command or a missing binding sends the user to the site root
					// rather than showing an error.
					if (loginSamlUserCommandResponse.Result != LoginSamlUserCommandResponse.ResultType.Success ||
						loginSamlUserCommandResponse.RedirectBinding == null)
					{
						return this.Redirect(getSsoConfigResponse.SsoConfig.BaseUrl + "/");
					}

					// The binding becomes the redirect to the identity provider that carries the
					// SAML request.
					return loginSamlUserCommandResponse.RedirectBinding.ToActionResult();
				default:
					return this.BadRequest("Invalid SSO configuration type.");
			}
		}
		catch (HttpRequestException e)
		{
			// Only HttpRequestException is caught; it is logged and control falls through to the
			// redirect below, while other exceptions propagate.
			Log.Error(
				e,
				"Failed to authenticate using {Type} SSO provider.",
				getSsoConfigResponse.SsoConfig.SsoType);
		}

		// Reached only after an HttpRequestException, since every branch of the switch returns.
		return this.Redirect(getSsoConfigResponse.SsoConfig.BaseUrl);
	}

	/// <summary>
	/// Acts as the SAML assertion consumer. Tenant and provider may come from the path; the
	/// identity provider's posted request is read into a generic request, checked by the consume
	/// command, and turned into a cookie session plus an application JWT.
	/// </summary>
	[Route("/callback/saml/{tenantId}/{ssoProvider}")]
	[Route("/callback/saml")]
	[AllowAnonymous]
	[ApiExplorerSettings(IgnoreApi = true)]
	public async Task<IActionResult> ConsumeSamlAssertions(
		string? tenantId = null,
		string? ssoProvider = null,
		CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// Sets the tenant before the config query and the settings factory are called; a blank
		// tenantId leaves the provider unchanged.
		if (!string.IsNullOrWhiteSpace(tenantId))
		{
			this.tenantProvider.SetTenantId(tenantId);
		}

		var httpRequest = await this.Request.ToGenericHttpRequestAsync();
		// Replaces the principal the request arrived with by an unauthenticated one, so nothing
		// from an earlier session is carried into this login.
		this.HttpContext.User = new ClaimsPrincipal(new ClaimsIdentity());

		// Only a Saml2 config is accepted here; any other result gives 400 before the settings are
		// built.
		var getSsoConfigResponse =
			await this.GetSamlSsoConfigQuery(ssoProvider, SingleSignOnType.Saml2, cancellationToken);
		if (getSsoConfigResponse.Result != GetSsoConfigQueryResponse.ResultType.Success ||
			getSsoConfigResponse.SsoConfig is not { SsoType: SingleSignOnType.Saml2 })
		{
			return this.BadRequest("Missing SSO Configuration");
		}

		var samlSettings =
			await this._saml2SettingsFactory.CreateSaml2Configuration(
				getSsoConfigResponse.SsoConfig, 
				tenantId,
				cancellationToken);

		var consumeSamlAssertionsResponse = await mediator.Send(
			new ConsumeSamlAssertionsCommandRequest
			{
				MdssSaml2Configuration = samlSettings,
				HttpRequest = httpRequest,
				TenantId = tenantId
			},
			cancellationToken);

		// All three values are needed later: the auth response for the session, and the return URL
		// for the final redirect.
		if (consumeSamlAssertionsResponse.Result != ConsumeSamlAssertionsCommandResponse.ResultType.Success ||
			consumeSamlAssertionsResponse.AuthResponse == null ||
			consumeSamlAssertionsResponse.ReturnUrl == null)
		{
			Log.Debug("Consuming SAML assertion failed.");
			return this.Redirect(samlSettings.SsoConfig.BaseUrl + "/");
		}

		// CreateSession from the SAML library signs the user in from the response after
		// SamlClaimsTransform reshapes the principal, and the returned principal becomes the
		// request user.
		this.HttpContext.User = await consumeSamlAssertionsResponse.AuthResponse
			.CreateSession(
				this.HttpContext,
				transformation: principal => SamlClaimsTransform.Transform(principal));

		// AuthType is "Saml2" on this path because of the type check above. These claims go onto
		// the first identity, which AuthenticateUserAndSendJwtCookie hands to the SSO
		// authentication command.
		var claims = new List<Claim>
		{
			new("AuthType", getSsoConfigResponse.SsoConfig.SsoType.ToString())
		};

		if (!string.IsNullOrWhiteSpace(tenantId))
		{
			claims.Add(new Claim("TenantId", tenantId));
		}

		var identity = this.HttpContext.User.Identities.FirstOrDefault();
		// When the principal has no identity, a new identity holding only these claims is added.
		if (identity == null)
		{
			this.HttpContext.User.AddIdentity(new ClaimsIdentity(claims));
		}
		else
		{
			identity.AddClaims(claims);
		}

		var authenticateSsoResult =
			await this.AuthenticateUserAndSendJwtCookie(
				samlSettings,
				consumeSamlAssertionsResponse,
				cancellationToken);
		return authenticateSsoResult;
	}

	/// <summary>
	/// Returns profile and token details for the caller. The token is checked by the JWT command,
	/// then the user is loaded by the current principal's NameIdentifier claim, not by the user the
	/// command returned.
	/// </summary>
	[HttpGet("user")]
	[ApiExplorerSettings(IgnoreApi = true)]
	public async Task<ActionResult<AuthenticateSsoUserDto>> GetAuthenticatedUser(CancellationToken cancellationToken = default)
	{
		var accessToken = this.GetAccessTokenFromContext();
		// A null or blank token, from either the header or the cookie, gives 401.
		if (string.IsNullOrWhiteSpace(accessToken))
		{
			return this.Unauthorized();
		}

		var authenticateResponse = await mediator.Send(
			new AuthenticateJwtCommandRequest { JwtToken = accessToken },
			cancellationToken);
		if (authenticateResponse.Result != HandlerResponse.ResultType.Success ||
			authenticateResponse.User == null)
		{
			return this.Unauthorized();
		}

		// Retrieve user profile info.
		var getUserResponse = await mediator.Send(
			new GetUserQueryRequest
			{
				Input = this.HttpContext.User.Claims
					.FirstOrDefault(cl =>
						cl.Type == ClaimTypes.NameIdentifier)?.Value ?? string.Empty,
				QueryToCall = QueryToCall.GetById
			},
			cancellationToken);

		// A missing NameIdentifier claim queries with an empty id, and any lookup failure returns
		// 400 with the whole query response as body. Expiry times the JWT command did not supply
		// are reported as DateTime.MinValue.
		ObjectResult result = getUserResponse.Result == HandlerResponse.ResultType.Success &&
			getUserResponse.User != null
			? new OkObjectResult(new AuthenticateSsoUserDto
			{
				Result = RestResponse.ResultType.Success,
				Email = getUserResponse.User.Email,
				UserName = getUserResponse.User.UserName,
				FullName = getUserResponse.User.FullName,
				Role = getUserResponse.User.Role,
				UserId = getUserResponse.User.Id,
				AccessToken = accessToken,
				AccessTokenExpiryTime = authenticateResponse.AccessTokenExpiryTime ?? DateTime.MinValue,
				RefreshToken = authenticateResponse.RefreshToken,
				RefreshTokenExpiryTime = authenticateResponse.RefreshTokenExpiryTime ?? DateTime.MinValue,
				User = new UserDto
				{
					Id = getUserResponse.User.Id,
					UserName = getUserResponse.User.UserName,
					FullName = getUserResponse.User.FullName,
					Email = getUserResponse.User.Email,
					Role = getUserResponse.User.Role
				}
			})
			: new BadRequestObjectResult(getUserResponse);

		return result;
	}

	/// <summary>
	/// Exchanges the access and refresh token cookies for a new pair and rewrites all five token
	/// cookies; nothing is read from the request body.
	/// </summary>
	[HttpPost("refreshToken")]
	[ApiExplorerSettings(IgnoreApi = true)]
	public async Task<ActionResult> RefreshAccessToken(CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// Both cookies must be present and non-blank, and each missing one gets its own 400
		// message.
		if (!this.HttpContext.Request.Cookies.TryGetValue("accessToken", out var accessToken) ||
			string.IsNullOrWhiteSpace(accessToken))
		{
			return this.BadRequest("accessToken is missing from cookies");
		}

		if (!this.HttpContext.Request.Cookies.TryGetValue("refreshToken", out var refreshToken) ||
			string.IsNullOrWhiteSpace(refreshToken))
		{
			return this.BadRequest("refreshToken is missing from cookies");
		}

		var response = await mediator.Send(
			new RefreshSsoAccessTokenCommandRequest
			{
				AccessToken = accessToken,
				RefreshToken = refreshToken
			},
			cancellationToken);
		if (response.Result != HandlerResponse.ResultType.Success)
		{
			// nameof passes the literal names "accessToken" and "refreshToken", so the log records
			// which values were involved, not the token text.
			Log.Error("Failed to refresh {AccessToken} using {RefreshToken}.", nameof(accessToken), nameof(refreshToken));
			return GetRefreshTokenErrorResult(response);
		}

		// A success result that lacks either token becomes a 500; if both are missing, the message
		// names accessToken.
		if (response.AccessToken == null || response.RefreshToken == null)
		{
			var missingToken = response.AccessToken == null ? nameof(accessToken) : nameof(refreshToken);
			Log.Error("Missing {MissingToken} in refreshToken response.", missingToken);
			return new ObjectResult(response) { StatusCode = 500 };
		}

		// Writes the same cookie set as a SAML login. Tokens go into non-readable cookies and
		// expiry times into readable ones in round-trip "o" format, each expiring with its token;
		// authenticationType follows the access token's expiry.
		this.HttpContext.Response.Cookies.Append(
			"accessToken",
			response.AccessToken,
			CookieHelper.CreateNonReadableCookieOptions(response.AccessTokenExpiryTime));

		this.HttpContext.Response.Cookies.Append(
			"refreshToken",
			response.RefreshToken,
			CookieHelper.CreateNonReadableCookieOptions(response.RefreshTokenExpiryTime));

		this.HttpContext.Response.Cookies.Append(
			"accessTokenExpiryTime",
			response.AccessTokenExpiryTime.ToString("o"),
			CookieHelper.CreateReadableCookieOptions(response.AccessTokenExpiryTime));

		this.HttpContext.Response.Cookies.Append(
			"refreshTokenExpiryTime",
			response.RefreshTokenExpiryTime.ToString("o"),
			CookieHelper.CreateReadableCookieOptions(response.RefreshTokenExpiryTime));

		this.HttpContext.Response.Cookies.Append(
			"authenticationType",
			"JWT",
			CookieHelper.CreateReadableCookieOptions(response.AccessTokenExpiryTime));

		// userId is null when the principal has no NameIdentifier claim, and it is only logged.
		var userId = this.HttpContext.User.Claims
			.FirstOrDefault(cl => cl.Type == ClaimTypes.NameIdentifier)?.Value;
		Log.Information("Successfully refreshed access token for user {UserId}.", userId);

		return new OkObjectResult(response);
	}

	/// <summary>
	/// Logs the user out by deleting the refresh token server-side, auditing the logout, clearing
	/// cookies and ending the cookie-scheme session. The user and the SSO config must both resolve
	/// first, or the endpoint returns 401 and deletes nothing.
	/// </summary>
	[HttpPost("logout")]
	[ApiExplorerSettings(IgnoreApi = true)]
	public async Task<ActionResult> Logout(CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		var refreshToken = this.GetRefreshTokenFromCookies();
		if (refreshToken == null)
		{
			return this.BadRequest("Refresh token is missing from cookies");
		}

		// Missing claims give an empty userId and a null provider and tenant.
		var (userId, ssoProvider, tenantId) = this.GetLogoutClaims();

		var getUserResponse = await mediator.Send(
			new GetUserQueryRequest
			{
				Input = userId,
				QueryToCall = QueryToCall.GetById
			},
			cancellationToken);

		var getUserNotFoundResult = GetLogoutUserNotFoundResult(getUserResponse);
		if (getUserNotFoundResult != null)
		{
			Log.Error("Cannot find logged in user during logout (userId: {UserId}).", userId);
			return getUserNotFoundResult;
		}

		// A null or unparsable provider name leaves the query's Provider filter null.
		var getSsoConfigResponse = await this.GetLogoutSsoConfig(ssoProvider, cancellationToken);
		var getSsoConfigNotFoundResult = GetLogoutSsoConfigNotFoundResult(getSsoConfigResponse);
		if (getSsoConfigNotFoundResult != null)
		{
			Log.Error(
				"Missing SSO Configuration for logout (provider: {Provider}, tenantId: {TenantId}).",
				ssoProvider, tenantId);
			return getSsoConfigNotFoundResult;
		}

		// The delete result is not checked here: the audit, cookie clearing and sign-out run
		// whatever it returns, and only the final status code reflects it.
		var result = await mediator.Send(
			new DeleteRefreshTokenCommandRequest()
			{
				QueryToCall = DeleteRefreshTokenQueryType.ByTokenString,
				Input = refreshToken
			},
			cancellationToken);

		// User is non-null here because GetLogoutUserNotFoundResult returns null only for a
		// successful lookup with a user.
		await this._authenticationAuditor.LogLogoutUser(
			new LogoutSsoUserDto
			{
				User = getUserResponse.User.ToDto()
			}, cancellationToken);

		this.ClearSsoCookies();
		await this.HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);

		return GetSsoLogoutResult(result);
	}

	/// <summary>
	/// Each cookie is deleted with the same kind of options it was written with: non-readable for
	/// the tokens, readable for the other three.
	/// </summary>
	private void ClearSsoCookies()
	{
		this.HttpContext.Response.Cookies.Delete("accessToken", CookieHelper.CreateNonReadableCookieOptions());
		this.HttpContext.Response.Cookies.Delete("refreshToken", CookieHelper.CreateNonReadableCookieOptions());
		this.HttpContext.Response.Cookies.Delete("authenticationType", CookieHelper.CreateReadableCookieOptions());
		this.HttpContext.Response.Cookies.Delete("accessTokenExpiryTime", CookieHelper.CreateReadableCookieOptions());
		this.HttpContext.Response.Cookies.Delete("refreshTokenExpiryTime", CookieHelper.CreateReadableCookieOptions());
	}

	/// <summary>
	/// Turns the SAML identity into an application JWT. An unsuccessful command, or a missing user,
	/// token or expiry, redirects to the base URL root. On success it writes the token cookies,
	/// audits the login and redirects to the checked return URL.
	/// </summary>
	private async Task<IActionResult> AuthenticateUserAndSendJwtCookie(
		MdssSaml2Configuration samlSettings,
		ConsumeSamlAssertionsCommandResponse consumeSamlAssertionsResponse,
		CancellationToken cancellationToken)
	{
		AuthenticateSsoCommandResponse authenticateSsoResponse;
		try
		{
			authenticateSsoResponse =
				await this.mediator.Send(
					new AuthenticateSsoCommandRequest
					{
						LoggedInIdentity = this.HttpContext.User?.Identities.FirstOrDefault()
					},
					cancellationToken);

			// SsoException is thrown and caught within this method, so all three checks share one
			// log-and-redirect path.
			if (authenticateSsoResponse.Result != AuthenticateSsoCommandResponse.ResultType.Success ||
				authenticateSsoResponse.User == null)
			{
				throw new SsoException($"Sso authentication failed: {authenticateSsoResponse.ResponseMessage}");
			}

			if (authenticateSsoResponse.SecurityToken == null ||
				!authenticateSsoResponse.AccessTokenExpiryTime.HasValue)
			{
				throw new SsoException("Sso authentication failed: Missing security token or access token expiry time.");
			}

			if (authenticateSsoResponse.RefreshToken == null ||
				!authenticateSsoResponse.RefreshTokenExpiryTime.HasValue)
			{
				throw new SsoException("Sso authentication failed: Missing refresh token or refresh token expiry time.");
			}
		}
		catch (SsoException e)
		{
			Log.Error(e, "Sso SAML authentication failed.");
			return this.Redirect(samlSettings.SsoConfig.BaseUrl + "/");
		}

		ClaimsPrincipal principal;
		try
		{
			// The issued token is validated, and its principal replaces the SAML one for the rest
			// of the request; any failure except cancellation redirects to the root.
			principal = this.authTokenHelper.ValidateToken(authenticateSsoResponse.SecurityToken);
		}
		catch (Exception e) when (e is not OperationCanceledException)
		{
			Log.Error(e, "Error validating JWT token generated for SAML authentication.");
			return this.Redirect(samlSettings.SsoConfig.BaseUrl + "/");
		}

		this.HttpContext.User = new ClaimsPrincipal(principal);

		// The HasValue checks above guarantee that .Value does not throw in these appends.
		this.HttpContext.Response.Cookies.Append(
			"accessToken",
			authenticateSsoResponse.SecurityToken,
			CookieHelper.CreateNonReadableCookieOptions(authenticateSsoResponse.AccessTokenExpiryTime.Value));
		this.HttpContext.Response.Cookies.Append(
			"refreshToken",
			authenticateSsoResponse.RefreshToken,
			CookieHelper.CreateNonReadableCookieOptions(authenticateSsoResponse.RefreshTokenExpiryTime.Value));
		this.HttpContext.Response.Cookies.Append(
			"authenticationType",
			"JWT",
			CookieHelper.CreateReadableCookieOptions(authenticateSsoResponse.AccessTokenExpiryTime.Value));
		this.HttpContext.Response.Cookies.Append(
			"accessTokenExpiryTime",
			authenticateSsoResponse.AccessTokenExpiryTime.Value.ToString("o"),
			CookieHelper.CreateReadableCookieOptions(authenticateSsoResponse.AccessTokenExpiryTime.Value));
		this.HttpContext.Response.Cookies.Append(
			"refreshTokenExpiryTime",
			authenticateSsoResponse.RefreshTokenExpiryTime.Value.ToString("o"),
			CookieHelper.CreateReadableCookieOptions(authenticateSsoResponse.RefreshTokenExpiryTime.Value));

		// The audit entry carries the access token, but no refresh token or expiry times.
		await this._authenticationAuditor.LogLoginUser(
			new AuthenticateSsoUserDto
			{
				Result = RestResponse.ResultType.Success,
				Email = authenticateSsoResponse.User.Email,
				UserName = authenticateSsoResponse.User.UserName,
				FullName = authenticateSsoResponse.User.FullName,
				Role = authenticateSsoResponse.User.Role,
				UserId = authenticateSsoResponse.User.Id,
				AccessToken = authenticateSsoResponse.SecurityToken,
				User = new UserDto()
				{
					Id = authenticateSsoResponse.User.Id,
					UserName = authenticateSsoResponse.User.UserName,
					FullName = authenticateSsoResponse.User.FullName,
					Email = authenticateSsoResponse.User.Email,
					Role = authenticateSsoResponse.User.Role
				}
			}, cancellationToken);

		Log.Debug("Consuming SAML assertion succeeded. Logged in.");
		// The caller already checked that ReturnUrl is non-null before calling this method.
		var returnUrl = consumeSamlAssertionsResponse.ReturnUrl!;
		// A URL that is neither local nor under the configured base URL is replaced by the base
		// URL root.
		if (!this.IsReturnUrlAllowed(returnUrl, samlSettings.SsoConfig.BaseUrl))
		{
			return this.Redirect(samlSettings.SsoConfig.BaseUrl + "/");
		}

		return this.Redirect(returnUrl);
	}

	/// <summary>
	/// Accepts local URLs, the base URL itself, or any path beneath it, compared
	/// case-insensitively. For base B the prefix is "B/", so "B", "b/x" and "B/x" pass, while "Bx"
	/// fails because the slash is required. An empty base URL allows only local URLs.
	/// </summary>
	private bool IsReturnUrlAllowed(string returnUrl, string? baseUrl)
	{
		if (this.Url.IsLocalUrl(returnUrl))
		{
			return true;
		}

		if (string.IsNullOrEmpty(baseUrl))
		{
			return false;
		}

		var prefix = baseUrl.EndsWith('/') ? baseUrl : baseUrl + "/";
		return string.Equals(returnUrl, baseUrl, StringComparison.OrdinalIgnoreCase) ||
			returnUrl.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Prefers a Bearer Authorization header. When any Authorization header is present the cookie
	/// is not read, so a non-Bearer header yields an empty string. With no header the accessToken
	/// cookie is used, and an absent cookie returns null.
	/// </summary>
	private string GetAccessTokenFromContext()
	{
		var accessToken = string.Empty;
		var authHeader = this.HttpContext.Request.Headers.Authorization;
		if (authHeader.Count > 0 || this.HttpContext.Request.Cookies.TryGetValue("accessToken", out accessToken))
		{
			var streamsAuthHeader = authHeader.FirstOrDefault();
			if (streamsAuthHeader != null &&
				streamsAuthHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
			{
				// "Bearer abc " gives "abc" after the seven-character prefix is cut off and the
				// rest is trimmed.
				accessToken = streamsAuthHeader["Bearer ".Length..].Trim();
			}
		}

		return accessToken;
	}

	private async Task<GetSsoConfigQueryResponse> GetSamlSsoConfigQuery(
		string? ssoProvider,
		SingleSignOnType ssoType,
		CancellationToken cancellationToken)
	{
		// Enum.TryParse is case-sensitive and fails on null, so a null, blank or differently cased
		// provider name leaves the provider filter empty rather than failing the request.
		var getSsoConfigResponse = await mediator.Send(new GetSsoConfigQueryRequest
		{
			QueryToCall = string.IsNullOrWhiteSpace(ssoProvider)
				? SsoConfigQueryToCall.GetByFilter
				: SsoConfigQueryToCall.GetByFilter,
			Provider = !Enum.TryParse(ssoProvider, out SingleSignOnProvider result) ? null : result,
			SsoType = ssoType
		}, cancellationToken);
		return getSsoConfigResponse;
	}

	private async Task<GetSsoConfigQueryResponse> GetLoginSsoConfig(
		string? ssoProvider,
		string? ssoType,
		CancellationToken cancellationToken)
	{
		// Works like the SAML lookup, but the type also comes from the query string; for example,
		// "Saml2" filters to SAML, while "saml2" or an unknown name leaves the type unfiltered.
		var getSsoConfigResponse = await mediator.Send(new GetSsoConfigQueryRequest
		{
			QueryToCall = string.IsNullOrWhiteSpace(ssoProvider) || string.IsNullOrWhiteSpace(ssoType)
				? SsoConfigQueryToCall.GetByFilter
				: SsoConfigQueryToCall.GetByFilter,
			Provider = !Enum.TryParse(ssoProvider, out SingleSignOnProvider result) ? null : result,
			SsoType = !Enum.TryParse(ssoType, out SingleSignOnType ssoTypeResult) ? null : ssoTypeResult
		}, cancellationToken);
		return getSsoConfigResponse;
	}

	private async Task<GetSsoConfigQueryResponse> GetLogoutSsoConfig(
		string? ssoProvider,
		CancellationToken cancellationToken)
	{
		// Builds a provider-only lookup with no type filter, so the match depends on the provider
		// alone.
		var getSsoConfigResponse = await mediator.Send(new GetSsoConfigQueryRequest
		{
			QueryToCall = string.IsNullOrWhiteSpace(ssoProvider)
				? SsoConfigQueryToCall.GetByFilter
				: SsoConfigQueryToCall.GetByFilter,
			Provider = !Enum.TryParse(ssoProvider, out SingleSignOnProvider result) ? null : result,
		}, cancellationToken);
		return getSsoConfigResponse;
	}

	private string? GetRefreshTokenFromCookies()
	{
		// A blank cookie value counts as missing.
		if (!this.HttpContext.Request.Cookies.TryGetValue("refreshToken", out var refreshToken) ||
			string.IsNullOrWhiteSpace(refreshToken))
		{
			return null;
		}
		return refreshToken;
	}

	private (string userId, string? ssoProvider, string? tenantId) GetLogoutClaims()
	{
		var userId = this.HttpContext.User.Claims
				.FirstOrDefault(cl =>
					cl.Type == ClaimTypes.NameIdentifier)?.Value ?? string.Empty;

		var ssoProvider = this.HttpContext.User.Claims.FirstOrDefault(
			cl => cl.Type == "AuthProvider")?.Value;
		var tenantId = this.HttpContext.User.Claims.FirstOrDefault(
			cl => cl.Type == "TenantId")?.Value;

		return (userId, ssoProvider, tenantId);
	}

	/// <summary>
	/// Returns null when the user was found; the caller returns any non-null result as the
	/// response.
	/// </summary>
	private static UnauthorizedResult? GetLogoutUserNotFoundResult(
		GetUserQueryResponse response)
	{
		if (response.Result == HandlerResponse.ResultType.Success &&
			response.User != null)
		{
			return null;
		}

		return new UnauthorizedResult();
	}

	/// <summary>
	/// Uses the same null-means-found convention for the SSO config lookup, and a failure here also
	/// maps to 401.
	/// </summary>
	private static UnauthorizedResult? GetLogoutSsoConfigNotFoundResult(
		GetSsoConfigQueryResponse response)
	{
		if (response.Result == GetSsoConfigQueryResponse.ResultType.Success &&
			response.SsoConfig != null)
		{
			return null;
		}

		return new UnauthorizedResult();
	}

	/// <summary>
	/// Called only for non-success results: NotFound gives 404, Error gives 400 and InternalError
	/// gives 500. Any other type throws InvalidOperationException.
	/// </summary>
	private static ObjectResult GetRefreshTokenErrorResult(RefreshSsoAccessTokenCommandResponse result)
	{
		ObjectResult objectResult = result.Result switch
		{
			HandlerResponse.ResultType.NotFound => new NotFoundObjectResult(result),
			HandlerResponse.ResultType.Error => new BadRequestObjectResult(result),
			HandlerResponse.ResultType.InternalError => new ObjectResult(result)
			{
				StatusCode = 500
			},
			_ => throw new InvalidOperationException($"Unexpected result type: {result.Result}"),
		};
		return objectResult;
	}

	private static ObjectResult GetSsoLogoutResult(DeleteRefreshTokenCommandResponse result)
	{
		// Maps the delete outcome to the logout status with the delete response as body: Success
		// gives 200, NotFound 404, Error 400 and InternalError 500. Other types throw
		// SsoException, after the cookies have already been cleared.
		ObjectResult objectResult = result.Result switch
		{
			HandlerResponse.ResultType.Success => new OkObjectResult(result),
			HandlerResponse.ResultType.NotFound => new NotFoundObjectResult(result),
			HandlerResponse.ResultType.Error => new BadRequestObjectResult(result),
			HandlerResponse.ResultType.InternalError => new ObjectResult(result)
			{
				StatusCode = 500
			},
			_ => throw new SsoException("Error occurred on logout SSO request."),
		};
		return objectResult;
	}
}
