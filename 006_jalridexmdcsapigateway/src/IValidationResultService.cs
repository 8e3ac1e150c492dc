/*
 * Declares a converter from a FluentValidation ValidationResult to a value of type T.
 */
using FluentValidation.Results;
using System.Text.Json;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Because T is marked out, a converter to a derived type can be used where a converter to its
    /// base is expected.
    /// </summary>
    internal interface IValidationResultService<out T>
    {
        T GetResult(ValidationResult validationResult);
    }
}
