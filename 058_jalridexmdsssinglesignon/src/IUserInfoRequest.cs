/*
 * Sends a single request with an access token and returns its response.
 */
namespace jalridex.mdss.singlesignon;

public interface IUserInfoRequest
{
    public Task<Response> Execute(string accessToken, CancellationToken cancellationToken = default);
}
