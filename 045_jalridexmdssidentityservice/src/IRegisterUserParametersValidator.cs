/*
 * Checks user registration parameters and returns a ValidationResult.
 */
namespace jalridex.mdss.identity.service;

internal interface IRegisterUserParametersValidator
{
    ValidationResult Validate(RegisterUserParameters parameters);
}
