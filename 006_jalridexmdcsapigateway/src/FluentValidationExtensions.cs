/*
 * Adds WithDebugMessage, which only forwards to FluentValidation's WithMessage, so the given text
 * becomes the rule's error message.
 */
using FluentValidation;

namespace jalridex.mdcs.api.gateway
{
    internal static class FluentValidationExtensions
    {
        public static IRuleBuilderOptions<T, TProperty> WithDebugMessage<T, TProperty>(
            this IRuleBuilderOptions<T, TProperty> rule, string errorMessage)
        {
            return DefaultValidatorOptions.WithMessage(rule, errorMessage);
        }
    }
}
