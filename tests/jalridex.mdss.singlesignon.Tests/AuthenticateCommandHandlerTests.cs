using System.Security.Claims;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using Microsoft.AspNetCore.Http;
using MongoDB.Driver;
using Xunit;

namespace jalridex.mdss.singlesignon.Tests;

public sealed class AuthenticateCommandHandlerTests
{
    private readonly Users _users = new();

    [Fact]
    public async Task Okta_GroupsClaim_CreatesUserWithAdministratorWinningOverReadOnly()
    {
        var response = await AuthenticateAsync("ReadOnlyAdministrator", "Administrator");

        Assert.Equal(AuthenticateCommandResponse.ResultType.Success, response.Result);
        Assert.Equal("token-1", response.SecurityToken);
        var user = Assert.Single(_users.Added);
        Assert.Equal(("okta-user-1", "jane@example.com", "Jane", UserRole.Administrator), (user.Id, user.Email, user.UserName, user.Role));
    }

    [Fact]
    public async Task RoleOutsideTheKnownNames_IsInvalidSsoProperties()
    {
        var response = await AuthenticateAsync("administrator");

        Assert.Equal(AuthenticateCommandResponse.ResultType.InvalidSsoProperties, response.Result);
        Assert.Empty(_users.Added);
    }

    private Task<AuthenticateCommandResponse> AuthenticateAsync(params string[] groups)
    {
        var identity = new ClaimsIdentity(
            [
                new Claim("AuthProvider", "okta"),
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/userdata", "token-1"),
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", "okta-user-1"),
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress", "jane@example.com"),
                new Claim(ClaimTypes.Name, "Jane"),
                .. groups.Select(g => new Claim("groups", g))
            ], "oidc");
        var accessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(identity) } };
        return new AuthenticateCommandHandler(_users, accessor).Handle(new AuthenticateCommandRequest(), CancellationToken.None);
    }

    private sealed class Users : IUserProvider
    {
        public List<User> Added { get; } = [];
        public Task<User> GetById(string userId, CancellationToken cancellationToken = default) => Task.FromResult(Added.FirstOrDefault(u => u.Id == userId)!);
        public Task<bool> Add(User user, CancellationToken cancellationToken = default) { Added.Add(user); return Task.FromResult(true); }
        public Task<User> GetByUserName(string userName, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<User> GetByEmail(string emailAddress, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<IEnumerable<User>> GetAllActivePagedBySearchTerm(int startIndex, int count, string searchTerm = "", CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<IEnumerable<User>> GetAllActiveUsers(CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<IEnumerable<User>> GetAllWithRole(UserRole userRole, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<bool> Any(CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<bool> Update(string id, UpdateDefinition<User> updateDefinition, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<long> CountActiveUsers(string searchTerm = "", CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<bool> Delete(string userId, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }
}
