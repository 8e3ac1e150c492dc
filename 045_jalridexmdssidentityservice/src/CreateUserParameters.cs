/*
 * Extends the registration parameters with the role to assign, so a new user carries the inherited
 * registration fields plus a UserRole.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Parameters")]
[Serializable]
public sealed class CreateUserParameters
    : RegisterUserParameters
{
    public UserRole Role { get; set; }
}
