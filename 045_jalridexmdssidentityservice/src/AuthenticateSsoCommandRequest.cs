/*
 * Carries the signed-in ClaimsIdentity to AuthenticateSsoCommandHandler, which takes every claim
 * it needs from LoggedInIdentity; the other string properties are optional and may stay null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;
using MediatR;

namespace jalridex.mdss.identity.service;

internal sealed class AuthenticateSsoCommandRequest : IRequest<AuthenticateSsoCommandResponse>
{
    public required ClaimsIdentity LoggedInIdentity { get; set; }
    public string? SsoUserId { get; set; }
    public string? UserEmail { get; set; }
    public string? UserRole { get; set; }
    public string? Provider { get; set; }
    public string? SecurityToken { get; set; }
    
    public AuthenticateSsoCommandRequest() { }
}
