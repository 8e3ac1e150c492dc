/*
 * Marker requirement with no data; its handler decides whether it is met.
 */
using Microsoft.AspNetCore.Authorization;

namespace jalridex.mdcs.api.gateway;


public sealed class LocalOrSsoAdministratorRoleRequirement : IAuthorizationRequirement
{
    
}
