/*
 * Declares a synchronous check of role update parameters that returns a ValidationResult.
 */
namespace jalridex.mdss.identity.service;

internal interface IUpdateUserRoleParametersValidator
{
    ValidationResult Validate(UpdateUserRoleParameters parameters);
}
