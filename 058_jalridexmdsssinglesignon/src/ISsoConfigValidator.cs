/*
 * Checks an SSO configuration update request and returns the command's response.
 */
namespace jalridex.mdss.singlesignon;

public interface ISsoConfigValidator
{
    Task<UpdateSsoConfigCommandResponse> Validate(UpdateSsoConfigCommandRequest request, CancellationToken cancellationToken = default);
}
