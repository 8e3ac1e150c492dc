using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.singlesignon;

/// <summary>
/// The value must be set (a string not blank) when the named bool property is true.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class RequiredIfOtherFieldIsTrueAttribute : ValidationAttribute
{
    public RequiredIfOtherFieldIsTrueAttribute(string otherField) : base("The field {0} cannot be null or empty if " + otherField + " is true")
    {
        OtherField = otherField;
    }

    public string OtherField { get; }

    protected virtual bool IsMissing(object? value) => value is null || value is string s && string.IsNullOrWhiteSpace(s);

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        var other = validationContext.ObjectType.GetProperty(OtherField)?.GetValue(validationContext.ObjectInstance);
        return other is true && IsMissing(value)
            ? new ValidationResult(FormatErrorMessage(validationContext.DisplayName), validationContext.MemberName is { } member ? [member] : null)
            : ValidationResult.Success;
    }
}

/// <summary>
/// The value must not be null when the named bool property is true; an empty string is allowed.
/// </summary>
public sealed class RequiredOrEmptyIfOtherFieldIsTrueAttribute(string otherField) : RequiredIfOtherFieldIsTrueAttribute(otherField)
{
    protected override bool IsMissing(object? value) => value is null;
}
