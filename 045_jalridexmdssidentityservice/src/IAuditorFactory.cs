/*
 * Creates the auditor used to record authentication events.
 */
namespace jalridex.mdss.identity.service;

public interface IAuditorFactory
{
    IAuthenticationAuditor CreateAuthenticationAuditor();
}
