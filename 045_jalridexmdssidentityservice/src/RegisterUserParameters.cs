/*
 * Input for registering a user. Every field is optional and may be null, so the code that consumes
 * it decides which ones are required.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Parameters")]
[Serializable]
public class RegisterUserParameters
{
    public string? FullName { get; set; }
    public string? UserName { get; set; }
    public string? Password { get; set; }
    public string? Email { get; set; }
    public string? SsoUserId { get; set; }
    public string? TenantId { get; set; }
}
