/*
 * Declares async validation of an SSO config update request, returning its response.
 */
namespace jalridex.mdss.identity.service;

public interface ISsoConfigValidator
{
    public Task<UpdateSsoConfigCommandResponse> Validate(UpdateSsoConfigCommandRequest request, CancellationToken cancellationToken = default);
}
