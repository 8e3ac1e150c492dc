/*
 * Validation attribute for tag keys and values on properties. It rejects null, empty or
 * whitespace-only input, any value starting with the reserved "aws:" prefix, and any character
 * outside letters, digits, space and + - = . _ : / @. It returns the first failing check's
 * message.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace jalridex.mdss.core.infrastructure
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TagKeyOrValue : ValidationAttribute
    {
        /// <summary>
        /// Caps each regex match at 100 ms; if a match runs longer, Regex.IsMatch throws
        /// RegexMatchTimeoutException instead of returning a result.
        /// </summary>
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromMilliseconds(100);
        private const string AllowedCharactersPattern = @"^[a-zA-Z0-9 +\-=._:/@]+$";
        private const string BeginsWithAws = "^aws:";
        private const string ErrorMessageForEmptyValue = "The value cannot be null, empty or contain only whitespace";
        private const string ErrorMessageForSpecialCharacters = "The input cannot contain special characters.Allowed characters are: letters, numbers, whitespace, + - = . _ : / @";
        private const string ErrorMessageForAwsPrefix = "The value cannot start with \"aws:\". The prefix is reserved for AWS use";

        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            // Any value that is not a string becomes null here, so it fails with the empty-value
            // message.
            var stringValue = value as string;

            if (string.IsNullOrWhiteSpace(stringValue))
            {
                return new ValidationResult(ErrorMessageForEmptyValue);
            }

            // This check runs before the character check because "aws:env" uses only allowed
            // characters and would otherwise pass. The match is case-sensitive, so "AWS:env" is
            // accepted.
            if (Regex.IsMatch(stringValue, BeginsWithAws, RegexOptions.None, RegexTimeout))
            {
                return new ValidationResult(ErrorMessageForAwsPrefix);
            }

            if (!Regex.IsMatch(stringValue, AllowedCharactersPattern, RegexOptions.None, RegexTimeout))
            {
                return new ValidationResult(ErrorMessageForSpecialCharacters);
            }

            return ValidationResult.Success;
        }
    }
}
