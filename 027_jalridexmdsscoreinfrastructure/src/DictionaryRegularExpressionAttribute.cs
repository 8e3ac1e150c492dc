/*
 * Validates that every key, and every non-null value, of a string dictionary matches its own
 * regular expression, reporting the first entry that fails.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Represents a validation attribute that ensures all key-value pairs in a dictionary match specified regular expressions.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class DictionaryRegularExpressionAttribute : ValidationAttribute
{
	/// <summary>
	/// Each match is limited to 100 ms; a longer match throws RegexMatchTimeoutException out of
	/// IsValid instead of returning a validation failure.
	/// </summary>
	private static readonly TimeSpan RegexTimeout = TimeSpan.FromMilliseconds(100);
	private readonly Regex _keyRegex;
	private readonly Regex _valueRegex;
	public DictionaryRegularExpressionAttribute(string keyPattern, string valuePattern)
	{
		KeyPattern = keyPattern;
		ValuePattern = valuePattern;
		// Both patterns are parsed and compiled in the constructor, so an invalid pattern throws
		// when the attribute instance is created.
		_keyRegex = new Regex(keyPattern, RegexOptions.Compiled, RegexTimeout);
		_valueRegex = new Regex(valuePattern, RegexOptions.Compiled, RegexTimeout);
	}

	public string KeyPattern { get; }
	public string ValuePattern { get; }

	protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
	{
		// A null dictionary passes; requiring a value is left to other validation.
		if (value is null)
		{
			return ValidationResult.Success;
		}

		// Only IDictionary<string, string> is accepted; any other type, including other dictionary
		// types, fails.
		if (value is not IDictionary<string, string> dict)
		{
			return new ValidationResult($"The {validationContext.DisplayName} field is not a dictionary of strings.");
		}

		foreach (var (key, val) in dict)
		{
			if (!_keyRegex.IsMatch(key))
			{
				return new ValidationResult($"The key '{key}' in {validationContext.DisplayName} is not valid.");
			}

			// Null values are not matched, so for those entries only the key is checked.
			if (val is not null && !_valueRegex.IsMatch(val))
			{
				return new ValidationResult($"The value for key '{key}' in {validationContext.DisplayName} is not valid.");
			}
		}

		return ValidationResult.Success;
	}
}
