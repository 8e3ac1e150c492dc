/*
 * Exposes the single sign-on endpoints under api/Sso: starting an OpenID Connect login, reporting
 * the signed-in user, signing out, and reading or changing the stored SSO configuration. The login
 * outcome and the configuration reads and writes go through MediatR requests, while Login and
 * Logout read the first stored configuration directly from the provider. Login lookups, logouts
 * and configuration updates are recorded through an auditor before the response is returned. A
 * successful update of an enabled configuration rebuilds the OpenID Connect handler options and
 * swaps them into the options cache, so later challenges use the new settings.
 */
using System;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdss.singlesignon;
using Swashbuckle.AspNetCore.Annotations;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Every action needs the HasLocalOrSsoReadOnlyPrivileges policy unless it is marked
    /// AllowAnonymous. An action's own Authorize attribute is added to this one rather than
    /// replacing it, so both policies must pass.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize(Policy = "HasLocalOrSsoReadOnlyPrivileges")]
    [SwaggerTag("Sso Authentication and Sso configuration update")]
    public sealed class SsoController : ControllerBase
    {
        /// <summary>
        /// Used only by Logout, to resolve the requesting user that goes into the audited logout
        /// record.
        /// </summary>
        private readonly IQueryFactory _queryFactory;
        /// <summary>
        /// Kept for Update, which builds a per-call configuration auditor bound to the current user
        /// id.
        /// </summary>
        private readonly IAuditorFactory _auditorFactory;
        private readonly IMediator _mediator;
        private readonly ISsoConfigProvider _ssoConfigProvider;
        /// <summary>
        /// Needed only when rebuilding OpenID Connect options from a stored configuration.
        /// </summary>
        private readonly IManagedAesFactory _managedAesFactory;
        /// <summary>
        /// This is the named-options cache that the OpenID Connect handler's options monitor reads
        /// per scheme; RefreshSsoConfiguration replaces the entry for the default scheme.
        /// </summary>
        private readonly IOptionsMonitorCache<OpenIdConnectOptions> _optionsCache;
        private readonly OpenIdConnectPostConfigureOptions _postConfigureOptions;
        /// <summary>
        /// Created once per controller instance and shared by the login lookup and logout actions.
        /// </summary>
        private readonly IAuthenticationAuditor _authenticationAuditor;

        /// <summary>
        /// Each dependency is null-checked. The authentication auditor is built last because it
        /// needs _auditorFactory to be assigned first.
        /// </summary>
        public SsoController(IQueryFactory queryFactory, IMediator mediator, ISsoConfigProvider ssoConfigProvider,
            IManagedAesFactory managedAesFactory, IOptionsMonitorCache<OpenIdConnectOptions> optionsCache,
            OpenIdConnectPostConfigureOptions postConfigureOptions, IAuditorFactory auditorFactory)
        {
            _queryFactory = queryFactory ?? throw new ArgumentNullException(nameof(queryFactory));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _ssoConfigProvider = ssoConfigProvider ?? throw new ArgumentNullException(nameof(ssoConfigProvider));
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
            _optionsCache = optionsCache ?? throw new ArgumentNullException(nameof(optionsCache));
            _postConfigureOptions = postConfigureOptions ?? throw new ArgumentNullException(nameof(postConfigureOptions));
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
            _authenticationAuditor = _auditorFactory.CreateAuthenticationAuditor();
        }

        /// <summary>
        /// This anonymous entry point hands the browser to the identity provider through the OpenID
        /// Connect challenge.
        /// </summary>
        [HttpGet("login")]
        [AllowAnonymous]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult> Login(string returnUrl = "/", CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Login cannot start without an enabled SSO configuration; a missing or disabled one
            // yields 400 rather than a challenge.
            if (await _ssoConfigProvider.GetFirst(cancellationToken).ConfigureAwait(false) is not { IsEnabled: true } ssoConfig)
            {
                return BadRequest("Missing SSO Configuration");
            }

            if (string.IsNullOrEmpty(returnUrl) || !Url.IsLocalUrl(returnUrl))
            {
                returnUrl = "/";
            }

            // A challenge on the OpenID Connect scheme produces the redirect to the provider. Once
            // sign-in completes, the handler sends the browser to RedirectUri.
            return Challenge(
                new AuthenticationProperties { RedirectUri = ssoConfig.BaseUrl + returnUrl },
                OpenIdConnectDefaults.AuthenticationScheme); 
        }

        /// <summary>
        /// The action is anonymous, so an unauthenticated caller gets a 401 with
        /// FailedSsoAuthentication instead of a login challenge.
        /// </summary>
        [HttpGet("user")]
        [AllowAnonymous]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult<AuthenticateUserDto>> GetAuthenticatedUser(
            CancellationToken cancellationToken = default)
        {
            AuthenticateUserDto model;
            // A null Identity fails the pattern and falls through to the 401 path.
            if (HttpContext.User.Identity is { IsAuthenticated: true })
            {
                var request = new AuthenticateCommandRequest();
                var response = await _mediator.Send(request, cancellationToken).ConfigureAwait(false);
                switch (response.Result)
                {
                    case AuthenticateCommandResponse.ResultType.Success:
                        // The success model carries the security token from the handler along with
                        // the user fields, and it is audited before it is returned.
                        model = new AuthenticateUserDto
                        {
                            Result = AuthenticateUserDto.ResultType.Success, Email = response.User.Email,
                            UserName = response.User.UserName, FullName = response.User.FullName,
                            Role = response.User.Role, AccessToken = response.SecurityToken, User = response.User
                        };
                        await _authenticationAuditor.LogLoginUser(model, cancellationToken).ConfigureAwait(false);
                        return Ok(model);
                    // Both failure kinds collapse into FailedSsoAuthentication with a 400 and keep
                    // the handler's key and message. An unlisted result throws and is not audited.
                    case AuthenticateCommandResponse.ResultType.InvalidSsoProperties:
                    case AuthenticateCommandResponse.ResultType.AnErrorHasOccurred:
                        model = new AuthenticateUserDto
                        {
                            Result = AuthenticateUserDto.ResultType.FailedSsoAuthentication,
                            ResponseKey = response.ResponseKey, ResponseMessage = response.ResponseMessage
                        };
                        await _authenticationAuditor.LogLoginUser(model, cancellationToken).ConfigureAwait(false);
                        return BadRequest(model);
                    default:
                        throw new ArgumentOutOfRangeException(nameof(AuthenticateCommandResponse.ResultType));
                }
            }

            model = new AuthenticateUserDto { Result = AuthenticateUserDto.ResultType.FailedSsoAuthentication };
            await _authenticationAuditor.LogLoginUser(model, cancellationToken).ConfigureAwait(false);
            return Unauthorized(model);
        }

        /// <summary>
        /// Signs out of the cookie scheme only. The OpenID Connect scheme is not signed out here,
        /// so no sign-out request goes to the identity provider.
        /// </summary>
        [HttpGet("logout")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Authorize(Policy = "HasSsoReadOnlyPrivileges")]
        public async Task<ActionResult> Logout(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var user = await this.GetRequestUser(_queryFactory, cancellationToken).ConfigureAwait(false);
            await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme).ConfigureAwait(false);
            LogoutUserDto model = new() { Result = LogoutUserDto.ResultType.Success, User = user };
            await _authenticationAuditor.LogLogoutUser(model, cancellationToken).ConfigureAwait(false);

            // The browser is sent back to the root of the configured base URL. Unlike Login, this
            // path does not check whether the configuration is enabled.
            var ssoConfig = await _ssoConfigProvider.GetFirst(cancellationToken).ConfigureAwait(false);
            return Redirect(ssoConfig.BaseUrl + "/");
        }

        /// <summary>
        /// Because the check is anonymous, the success body copies only IsEnabled, SsoType and
        /// SsoProvider. ClientId, BaseUrl and Authority stay at the defaults of a new SsoConfig.
        /// </summary>
        [HttpGet("config/isenabled")]
        [AllowAnonymous]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult<SsoConfigDto>> IsSsoConfigured(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var request = new GetSsoConfigQueryRequest();
            var response = await _mediator.Send(request, cancellationToken).ConfigureAwait(false);

            switch (response.Result)
            {
                case GetSsoConfigQueryResponse.ResultType.Success:
                    return Ok(new SsoConfigDto
                    {
                        Result = RestResponse.ResultType.Success,
                        IsEnabled = response.SsoConfig.IsEnabled,
                        SsoType = response.SsoConfig.SsoType,
                        SsoProvider = response.SsoConfig.SsoProvider,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage
                    });
                // A missing configuration yields 404 with an Error result, carrying the handler's
                // key and message.
                case GetSsoConfigQueryResponse.ResultType.NotFound:
                    return NotFound(new SsoConfigDto
                    {
                        Result = RestResponse.ResultType.Error,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage
                    });
                default:
                    throw new ArgumentOutOfRangeException(nameof(GetSsoConfigQueryResponse.ResultType));
            }
        }

        /// <summary>
        /// Administrators also get ClientId, BaseUrl and Authority. ClientSecret and Scopes are
        /// never copied into this response, so they stay at the defaults of a new SsoConfig.
        /// </summary>
        [HttpGet("config")]
        [Authorize(Policy = "HasLocalAdministrativePrivileges")]
        [SwaggerOperation("Get Sso Configuration")]
        public async Task<ActionResult<SsoConfigDto>> GetSsoConfiguration(
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var request = new GetSsoConfigQueryRequest();
            var response = await _mediator.Send(request, cancellationToken).ConfigureAwait(false);

            switch (response.Result)
            {
                case GetSsoConfigQueryResponse.ResultType.Success:
                    return Ok(new SsoConfigDto
                    {
                        Result = RestResponse.ResultType.Success,
                        IsEnabled = response.SsoConfig.IsEnabled,
                        ClientId = response.SsoConfig.ClientId,
                        BaseUrl = response.SsoConfig.BaseUrl,
                        Authority = response.SsoConfig.Authority,
                        SsoType = response.SsoConfig.SsoType,
                        SsoProvider = response.SsoConfig.SsoProvider,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage
                    });
                case GetSsoConfigQueryResponse.ResultType.NotFound:
                    return NotFound(new SsoConfigDto
                    {
                        Result = RestResponse.ResultType.Error,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage
                    });
                default:
                    throw new ArgumentOutOfRangeException(nameof(GetSsoConfigQueryResponse.ResultType));
            }
        }

        /// <summary>
        /// The mediator handler decides whether the update succeeds. This action only refreshes the
        /// live handler options, audits the outcome and maps it to an HTTP result; an unlisted
        /// result throws.
        /// </summary>
        [HttpPatch]
        [Authorize(Policy = "HasLocalAdministrativePrivileges")]
        [SwaggerOperation("Update Sso Configuration")]
        public async Task<ActionResult<SsoConfigDto>> Update([FromBody] UpdateSsoConfigCommandRequest updateSsoConfigCommandRequest,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var response = await _mediator.Send(updateSsoConfigCommandRequest, cancellationToken).ConfigureAwait(false);
            // The auditor is created before the branch, so both success and error outcomes are
            // logged against the current user id.
            var auditor = await _auditorFactory.CreateSsoConfigurationAuditor(this.GetCurrentUserId()).ConfigureAwait(false);

            switch (response.Result)
            {
                case UpdateSsoConfigCommandResponse.ResultType.Success:
                    // The handler options are refreshed only after the update succeeded, and only for
                    // an enabled configuration (a disabled one is stored unvalidated and never used to log in).
                    if (response.SsoConfig.IsEnabled)
                    {
                        RefreshSsoConfiguration(response.SsoConfig);
                    }
                    // SsoConfig is assigned last in this initializer, which replaces the inner
                    // object that the earlier setters wrote into. The DTO therefore reads
                    // everything, including ClientSecret and Scopes, from response.SsoConfig.
                    SsoConfigDto dto = new()
                    {
                        Result = RestResponse.ResultType.Success,
                        IsEnabled = response.SsoConfig.IsEnabled,
                        ClientId = response.SsoConfig.ClientId,
                        BaseUrl = response.SsoConfig.BaseUrl,
                        Authority = response.SsoConfig.Authority,
                        SsoType = response.SsoConfig.SsoType,
                        SsoProvider = response.SsoConfig.SsoProvider,
                        SsoConfig = response.SsoConfig
                    };
                    await auditor.LogSsoConfiguration(dto, cancellationToken).ConfigureAwait(false);
                    return Ok(dto);
                // Errors return 400 with the handler's key and message, and they are audited the
                // same way as successes.
                case UpdateSsoConfigCommandResponse.ResultType.Error:
                    dto = new SsoConfigDto
                    {
                        Result = RestResponse.ResultType.Error,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage
                    };
                    await auditor.LogSsoConfiguration(dto, cancellationToken).ConfigureAwait(false);
                    return BadRequest(dto);
                default:
                    throw new ArgumentOutOfRangeException(nameof(UpdateSsoConfigCommandResponse.ResultType));
            }
        }

        /// <summary>
        /// Builds fresh OpenID Connect options from the stored configuration, then runs the
        /// framework post-configuration on them so that derived settings get filled in before the
        /// options are cached.
        /// </summary>
        private void RefreshSsoConfiguration(SsoConfig ssoConfig)
        {
            var openIdConnectOptions = OpenIdAuthenticator.GetOpenIdConnectOptions(ssoConfig, _managedAesFactory);
            _postConfigureOptions.PostConfigure(OpenIdConnectDefaults.AuthenticationScheme, openIdConnectOptions);
            // TryAdd does not overwrite an existing entry, so the old scheme options must be
            // removed first. After that, the handler picks up the new options the next time it
            // reads the cache.
            _optionsCache.TryRemove(OpenIdConnectDefaults.AuthenticationScheme);
            _optionsCache.TryAdd(OpenIdConnectDefaults.AuthenticationScheme, openIdConnectOptions);
        }
    }
}
