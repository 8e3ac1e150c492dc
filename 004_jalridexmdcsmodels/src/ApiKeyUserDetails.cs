/*
 * API key details that tie a key to the user whose id it carries.
 */
namespace jalridex.mdcs.models;

public sealed class ApiKeyUserDetails : ApiKeyDetails
{
    public string UserId { get; set; }
}
