/*
 * Declares a synchronous check of user data update parameters that returns a ValidationResult.
 */
namespace jalridex.mdss.identity.service;

internal interface IUpdateUserDataParametersValidator
{
    ValidationResult Validate(UpdateUserDataParameters parameters);
}
