/*
 * Integration tests that drive the identity service's pipelines, mediator handlers, repositories
 * and helpers, all resolved from the host held by the shared fixture. They cover registration and
 * login, API keys (including a key encrypted under a newly stored AES key), JWT issuing,
 * validation and refresh, roles, SSO configuration storage, a SAML round trip against a local
 * identity provider, Argon2id hashing, and the password length rule. Each test opens its own DI
 * scope from fixture.Services. User and role names get random suffixes, so tests that share one
 * database do not collide. The two refresh-token tests delete the users they created once their
 * calls are made.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using MediatR;

namespace jalridex.mdss.identity.service.Tests;

/// <summary>
/// The collection attribute binds the class to the one IdentityServiceFixture instance of
/// IdentityCollection. Every test here therefore shares one built host and one database, and xUnit
/// runs the tests of a collection one after another.
/// </summary>
[Collection(nameof(IdentityCollection))]
public sealed class IdentityJobsTests(IdentityServiceFixture fixture)
{
    /// <summary>
    /// Every user registered here gets this password. It is 23 characters long, so it clears the
    /// twelve-character minimum that the last test checks.
    /// </summary>
    private static readonly string Password = "Correct-Horse-Battery-9";

    /// <summary>
    /// Registers a user through IRegisterUserPipeline, with the full name and email derived from
    /// the given name. It asserts success and returns the stored user id. The caller supplies a
    /// unique name so that the user name and email are new in the shared database.
    /// </summary>
    private async Task<string> RegisterAsync(IServiceProvider services, string name)
    {
        var result = await services.GetRequiredService<IRegisterUserPipeline>().Handle(new RegisterUserPipelineRequest
        {
            RegisterUserParameters = new RegisterUserParameters { FullName = "Test " + name, UserName = name, Email = name + "@example.com", Password = Password }
        }, CancellationToken.None);
        Assert.Equal(HandlerResponse.ResultType.Success, result.Result);
        // User is null-forgiven because the success result was asserted just before.
        return result.User!.Id;
    }

    [Fact]
    public async Task Users_FirstRegisteredUserLogsInWithItsPassword_AndAWrongPasswordIsRefused()
    {
        using var scope = fixture.Services.CreateScope();
        // The name is "admin" followed by the first 8 hex characters of a GUID, giving a
        // 13-character name such as "admin3f9a1c0b".
        var name = "admin" + Guid.NewGuid().ToString("N")[..8];
        await RegisterAsync(scope.ServiceProvider, name);
        var login = scope.ServiceProvider.GetRequiredService<IAuthenticateUserPipeline>();

        // The same pipeline instance handles both attempts. The second attempt appends one
        // character to the password, so the password is the only input that differs.
        var ok = await login.Handle(new AuthenticateUserPipelineRequest { UserName = name, Password = Password }, CancellationToken.None);
        var wrong = await login.Handle(new AuthenticateUserPipelineRequest { UserName = name, Password = Password + "x" }, CancellationToken.None);
        // A single-tenant user (no tenant) finishes a tour, and an update carrying its own email is no clash.
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var tour = await mediator.Send(new FinalizeUserTourCommandRequest { UserId = ok.User!.Id, TourType = UserTourType.OnboardingUi });
        // The stored user entity is loaded because the email update request takes the user itself
        // and not an id. The new email is set to the user's current email.
        var user = await scope.ServiceProvider.GetRequiredService<IUserRepository>().GetById(ok.User.Id, CancellationToken.None);
        var email = await mediator.Send(new UpdateUserEmailCommandRequest { User = user!, CurrentPassword = Password, NewEmail = user!.Email });

        // All assertions run after all calls, so the tour and email outcomes are recorded even
        // when a login assertion would fail.
        Assert.Equal(HandlerResponse.ResultType.Success, ok.Result);
        Assert.False(string.IsNullOrEmpty(ok.AccessToken));
        Assert.Equal(HandlerResponse.ResultType.Error, wrong.Result);
        Assert.Equal(HandlerResponse.ResultType.Success, tour.Result);
        Assert.Equal(HandlerResponse.ResultType.Success, email.Result);
    }

    [Fact]
    public async Task ApiKeys_AnAddedKeyAuthenticatesRequests_AndAnUnknownOneDoesNot()
    {
        using var scope = fixture.Services.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        // The user id ties the added key to a real registered user. The test checks it later
        // against accepted.User.UserId.
        var userId = await RegisterAsync(scope.ServiceProvider, "keys" + Guid.NewGuid().ToString("N")[..8]);
        var aes = scope.ServiceProvider.GetRequiredService<IManagedAesFactory>();
        var key = "key-" + Guid.NewGuid();

        // The stored value is the plain key encrypted by CreateManagedAes() with no argument and
        // then Base64-encoded. The authentication request below sends the plain key.
        var added = await mediator.Send(new AddApiKeyCommandRequest { ApiKey = new AddApiKeyDto { Value = aes.CreateManagedAes().EncryptUtf8ToBase64(key), Type = ApiKeyType.User, UserId = userId } });
        var accepted = await mediator.Send(new AuthenticateApiKeyCommandRequest { ApiKey = key });
        // A freshly generated key that was never added. The test expects it to be refused with
        // exactly the response key and message asserted below.
        var refused = await mediator.Send(new AuthenticateApiKeyCommandRequest { ApiKey = "key-" + Guid.NewGuid() });

        Assert.Equal(HandlerResponse.ResultType.Success, added.Result);
        Assert.Equal(HandlerResponse.ResultType.Success, accepted.Result);
        Assert.Equal(userId, accepted.User.UserId);
        Assert.NotEqual(HandlerResponse.ResultType.Success, refused.Result);
        Assert.Equal("REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_API_KEY_INVALID", refused.ResponseKey);
        Assert.Equal("Invalid API key", refused.ResponseMessage);

        // After a key rotation (049 rotate or the saga's promote step) the secrets are under the stored key.
        var newKey = Guid.NewGuid().ToString("N");
        var rotated = "key-" + Guid.NewGuid();
        // ExecuteDeleteAsync issues one DELETE over every ApiKeys row without loading any
        // entities. After it, the only key in the table is the one encrypted under newKey.
        await Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.ExecuteDeleteAsync(scope.ServiceProvider.GetRequiredService<IdentityDbContext>().ApiKeys);
        // This key is encrypted with CreateManagedAes(newKey) rather than the default key. It can
        // only be matched once newKey is the stored key.
        await mediator.Send(new AddApiKeyCommandRequest { ApiKey = new AddApiKeyDto { Value = aes.CreateManagedAes(newKey).EncryptUtf8ToBase64(rotated), Type = ApiKeyType.User, UserId = userId } });
        // The new key is stored as a JSON-serialized EncryptionKeySql through
        // AddNullEncryptionKey, with a UTC creation time.
        await scope.ServiceProvider.GetRequiredService<ISettingsRepository>().AddNullEncryptionKey(
            System.Text.Json.JsonSerializer.Serialize(new EncryptionKeySql { Value = newKey, CreatedAt = DateTime.UtcNow }));
        // Resolving the mediator from a new scope gives scoped services that were created after
        // the key was stored. From that scope, the test expects the rotated key to authenticate.
        using var after = fixture.Services.CreateScope();
        Assert.Equal(HandlerResponse.ResultType.Success,
            (await after.ServiceProvider.GetRequiredService<IMediator>().Send(new AuthenticateApiKeyCommandRequest { ApiKey = rotated })).Result);
    }

    [Fact]
    public void Tokens_AnIssuedAccessTokenValidates_AndATamperedOneDoesNot()
    {
        using var scope = fixture.Services.CreateScope();
        var helper = scope.ServiceProvider.GetRequiredService<IAuthTokenHelper>();
        var user = new UserDto { Id = "u1", UserName = "user1", FullName = "User One", Email = "u1@example.com" };

        // The access token is generated together with a new refresh token for the same user id.
        var jwt = helper.GenerateJwtAccessToken(user, helper.GenerateRefreshToken(user.Id)).Token;
        var principal = helper.ValidateToken(jwt);

        // The NameIdentifier claim of the validated principal carries the user id given to the
        // token generator.
        Assert.Equal("u1", principal!.FindFirstValue(ClaimTypes.NameIdentifier));
        // The last two characters of the JWT, which lie in its signature segment, are replaced.
        // The replacement is "BB" when the second-to-last character is 'A' and "AA" otherwise, so
        // the string always changes: for example "...Aq" becomes "...BB" and "...xq" becomes
        // "...AA". ThrowsAny expects validation to throw rather than return null.
        Assert.ThrowsAny<Exception>(() => helper.ValidateToken(jwt[..^2] + (jwt[^2] == 'A' ? "BB" : "AA")));
    }

    [Fact]
    public async Task Tokens_ARefreshTokenOfAnotherSessionRefreshesNothing()
    {
        using var scope = fixture.Services.CreateScope();
        var (helper, user) = (scope.ServiceProvider.GetRequiredService<IAuthTokenHelper>(), await SessionUserAsync(scope.ServiceProvider));
        // Both refresh tokens belong to the same user and both are stored. The only thing wrong
        // with the request is that the refresh token does not belong to the session the access
        // token was issued with.
        AuthToken mine = helper.GenerateRefreshToken(user.Id), other = helper.GenerateRefreshToken(user.Id);
        await scope.ServiceProvider.GetRequiredService<IRefreshTokenRepository>().Add(mine, CancellationToken.None);
        await scope.ServiceProvider.GetRequiredService<IRefreshTokenRepository>().Add(other, CancellationToken.None);

        var response = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new RefreshAccessTokenCommandRequest
        {
            AccessToken = helper.GenerateJwtAccessToken(user, mine).Token, RefreshToken = other.TokenString
        });
        // Users_FirstRegisteredUser... needs its user to be the first one, so this one goes again.
        await scope.ServiceProvider.GetRequiredService<IUserRepository>().Delete(user.Id);

        // The request pairs the access token bound to mine with other's token string, and the test
        // expects the refresh to end in Error.
        Assert.Equal(HandlerResponse.ResultType.Error, response.Result);
    }

    [Fact]
    public async Task Tokens_ARefreshedSsoAccessTokenKeepsItsProviderSession()
    {
        using var scope = fixture.Services.CreateScope();
        // The session user is a freshly registered user, reloaded and converted to a UserDto for
        // the token helper.
        var (helper, user) = (scope.ServiceProvider.GetRequiredService<IAuthTokenHelper>(), await SessionUserAsync(scope.ServiceProvider));
        var refresh = helper.GenerateRefreshToken(user.Id);
        await scope.ServiceProvider.GetRequiredService<IRefreshTokenRepository>().Add(refresh, CancellationToken.None);

        var response = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new RefreshAccessTokenCommandRequest
        {
            AccessToken = helper.GenerateJwtAccessToken(user, refresh, "Okta", "OpenIdConnect", "sid-1").Token, RefreshToken = refresh.TokenString
        });
        // The refreshed access token is validated so that its claims can be read back.
        var principal = helper.ValidateToken(response.AccessToken!);
        // The user is deleted before the assertions run, so a failing assertion does not leave the
        // user in the shared database.
        await scope.ServiceProvider.GetRequiredService<IUserRepository>().Delete(user.Id);

        // The provider name and the session id given to the original access token are expected as
        // claims of the refreshed one.
        Assert.Equal("Okta", principal!.FindFirstValue(AuthenticationConstants.ClaimAuthProvider));
        Assert.Equal("sid-1", principal.FindFirstValue(AuthenticationConstants.ClaimSsoSessionId));
    }

    /// <summary>
    /// Registers a "session" user, reads it back from IUserRepository by the returned id, and
    /// converts it with ToDto. The entity is null-forgiven because registration was just asserted.
    /// </summary>
    private async Task<UserDto> SessionUserAsync(IServiceProvider services) =>
        (await services.GetRequiredService<IUserRepository>().GetById(await RegisterAsync(services, "session" + Guid.NewGuid().ToString("N")[..8]), CancellationToken.None))!.ToDto();

    [Fact]
    public async Task Roles_ARoleIsCreatedOnce_AndAssignedToAUser()
    {
        using var scope = fixture.Services.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var userId = await RegisterAsync(scope.ServiceProvider, "roles" + Guid.NewGuid().ToString("N")[..8]);
        var roleName = "role-" + Guid.NewGuid().ToString("N")[..8];

        var created = await mediator.Send(new CreateRoleCommandRequest { RoleName = roleName });
        // A second create with the same name is expected to fail, so role names are treated as
        // unique.
        var again = await mediator.Send(new CreateRoleCommandRequest { RoleName = roleName });
        // ReplaceUserRoleBindings receives a list holding only the new role's id, which makes that
        // role the user's entire set of bindings.
        await scope.ServiceProvider.GetRequiredService<IAbacRepository>().ReplaceUserRoleBindings(userId, [created.Role!.Id], CancellationToken.None);

        Assert.Equal(HandlerResponse.ResultType.Success, created.Result);
        Assert.NotEqual(HandlerResponse.ResultType.Success, again.Result);
        // The user's roles are read back through the same repository and matched by the random
        // role name.
        Assert.Contains(await scope.ServiceProvider.GetRequiredService<IAbacRepository>().GetUserRoles(userId, CancellationToken.None), r => r.Name == roleName);
    }

    [Fact]
    public async Task SsoConfig_IsNotFoundBeforeOneIsStored_AndTheFirstUpdateStoresIt()
    {
        using var scope = fixture.Services.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        // The first read expects NotFound. This depends on no earlier test in the shared database
        // having stored an SSO configuration.
        var response = await mediator.Send(new GetSsoConfigQueryRequest { QueryToCall = SsoConfigQueryToCall.GetFirst });

        // A disabled SAML2 configuration with empty URLs and secrets and a default certificate
        // object. Only the provider, type and role names are given values.
        var updated = await mediator.Send(new UpdateSsoConfigCommandRequest
        {
            IsEnabled = false, SsoProvider = (int)SingleSignOnProvider.PingFederate, SsoType = (int)SingleSignOnType.Saml2, ClientId = "", ClientSecret = "", BaseUrl = "", Authority = "",
            IdentityProviderIssuer = "", IdentityProviderLoginUrl = "", IdentityProviderLogoutUrl = "",
            IdentityProviderCertificate = new IdentityProviderCertificate(), AdministratorRoleName = "admins", ReadonlyRoleName = "readers"
        });
        var stored = await mediator.Send(new GetSsoConfigQueryRequest { QueryToCall = SsoConfigQueryToCall.GetFirst });

        Assert.Equal(GetSsoConfigQueryResponse.ResultType.NotFound, response.Result);
        // The update answers with a result type from the single sign-on namespace, not with the
        // query's result type.
        Assert.Equal(jalridex.mdss.singlesignon.Response.ResultType.Success, updated.Result);
        Assert.Equal(GetSsoConfigQueryResponse.ResultType.Success, stored.Result);
    }

    [Fact]
    public async Task Sso_ASamlLoginGoesToTheProvider_AndItsSignedAnswerIsAccepted()
    {
        // A local SAML identity provider is started on port 8014, which is the port of the
        // Authority given below. It is stopped once the assertion has been consumed.
        var idp = SamlIdp.Program.Build(8014);
        await idp.StartAsync();
        using var scope = fixture.Services.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var ssoConfig = new SsoConfigDto
        {
            IsEnabled = true, SsoProvider = SingleSignOnProvider.PingFederate, SsoType = SingleSignOnType.Saml2, BaseUrl = "http://127.0.0.1:5045",
            Authority = "http://127.0.0.1:8014", ClientId = "", ClientSecret = "", IdentityProviderCertificate = "", IdentityProviderIssuer = "",
            LoginUrl = "", LogoutUrl = "", AdministratorRoleName = "admins", ReadonlyRoleName = "readers"
        };

        // The login command returns a redirect binding, and its RedirectLocation points at the
        // local provider.
        var login = await mediator.Send(new LoginSamlUserCommandRequest { SsoConfig = ssoConfig, ReturnUrl = "/" });
        // Fetching the redirect returns the provider's HTML page, which holds the form fields of
        // its answer.
        var page = await new HttpClient().GetStringAsync(login.RedirectBinding!.RedirectLocation);
        var form = new System.Collections.Specialized.NameValueCollection();
        // The regex captures each name="word" value="..." pair on the page and HTML-decodes each
        // value. This rebuilds the form a browser would post back.
        foreach (System.Text.RegularExpressions.Match field in System.Text.RegularExpressions.Regex.Matches(page, "name=\"(\\w+)\" value=\"([^\"]*)\""))
            form.Add(field.Groups[1].Value, System.Net.WebUtility.HtmlDecode(field.Groups[2].Value));
        // The captured form is replayed as a POST binding request. The SAML2 configuration comes
        // from ISaml2SettingsFactory for the same SsoConfigDto, with null as its second argument.
        var consumed = await mediator.Send(new ConsumeSamlAssertionsCommandRequest
        {
            MdssSaml2Configuration = await scope.ServiceProvider.GetRequiredService<ISaml2SettingsFactory>().CreateSaml2Configuration(ssoConfig, null, CancellationToken.None),
            HttpRequest = new ITfoxtec.Identity.Saml2.Http.HttpRequest { Method = "POST", Form = form, Query = new(), Binding = new ITfoxtec.Identity.Saml2.Saml2PostBinding() }
        });
        await idp.StopAsync();

        Assert.Equal(ConsumeSamlAssertionsCommandResponse.ResultType.Success, consumed.Result);
        // The NameId of the accepted response is the user the local provider answers with.
        Assert.Equal("sso.user@example.com", consumed.AuthResponse!.NameId.Value);
    }

    [Fact]
    public void Passwords_Argon2idHashesVerifyOnlyTheirOwnPassword()
    {
        // HashPassword returns a hash together with the salt it used. Both must be passed back to
        // VerifyHash.
        var (hash, salt) = PasswordHasher.HashPassword(Password, PasswordHashAlgorithm.Argon2id);

        Assert.True(PasswordHasher.VerifyHash(Password, hash, salt, PasswordHashAlgorithm.Argon2id));
        // A password with one extra character must fail against the same hash and salt.
        Assert.False(PasswordHasher.VerifyHash(Password + "!", hash, salt, PasswordHashAlgorithm.Argon2id));
    }

    [Fact]
    public void Registration_RefusesAPasswordShorterThanTwelveCharacters()
    {
        // The validator is built directly, without the host. "short" has 5 characters, below the
        // minimum of twelve.
        var result = new RegisterUserParametersValidator().Validate(new RegisterUserParameters
        {
            FullName = "Short", UserName = "short", Email = "short@example.com", Password = "short"
        });

        // Assert.Single also shows that the name, user name and email pass and only the password
        // rule fails.
        Assert.Equal(UiLocalizationKey.UserFailedPasswordMinChar, Assert.Single(result.Errors).Key);
    }
}
