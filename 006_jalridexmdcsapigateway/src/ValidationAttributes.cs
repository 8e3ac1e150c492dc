/*
 * Supplies data-annotation validators for uploaded files and for fields that depend on a sibling
 * property. Each attribute returns success for values it does not apply to, such as non-file or
 * null values, so it restricts only its own case; a custom ErrorMessage, when set, replaces the
 * built-in text. The conditional attributes find the sibling property by name through reflection
 * on the object instance in the validation context.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Mail;
using Microsoft.AspNetCore.Http;

namespace jalridex.mdcs.api.gateway
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class FormFileMaxSizeAttribute : ValidationAttribute
    {
        private readonly long _maxSize;

        public FormFileMaxSizeAttribute(long maxSize) => _maxSize = maxSize;

        /// <summary>
        /// The bound is in bytes and inclusive: with maxSize 1048576, a file of exactly 1048576
        /// bytes passes and 1048577 fails.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext) =>
            value is IFormFile file && file.Length > _maxSize
                ? new ValidationResult(ErrorMessage ?? $"The file cannot be larger than {_maxSize} bytes")
                : ValidationResult.Success;
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class FormFileExtensionAttribute : ValidationAttribute
    {
        private readonly string _extension;

        /// <summary>
        /// Normalizes to one leading dot, so "pdf" and ".pdf" both become ".pdf".
        /// </summary>
        public FormFileExtensionAttribute(string extension) => _extension = "." + extension.TrimStart('.');

        /// <summary>
        /// The comparison ignores case, so "Report.PDF" passes ".pdf"; a file name with no
        /// extension yields an empty extension and fails.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext) =>
            value is IFormFile file && !string.Equals(Path.GetExtension(file.FileName), _extension, StringComparison.OrdinalIgnoreCase)
                ? new ValidationResult(ErrorMessage ?? $"Only {_extension} files are accepted")
                : ValidationResult.Success;
    }

    /// <summary>
    /// The value is required while the named bool property of the same object is false.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredIfOtherFieldIsFalseAttribute : ValidationAttribute
    {
        private readonly string _otherField;

        public RequiredIfOtherFieldIsFalseAttribute(string otherField) => _otherField = otherField;

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // A misspelled or absent property name yields null, which never matches false, so the
            // field is then never required.
            var other = validationContext.ObjectType.GetProperty(_otherField)?.GetValue(validationContext.ObjectInstance);
            // Null, empty or whitespace-only strings count as missing; any other non-null value
            // counts as present.
            bool isMissing = value == null || value is string s && string.IsNullOrWhiteSpace(s);
            // The pattern matches only a boxed false, so a null bool? on the other property does
            // not make the field required.
            return other is false && isMissing
                ? new ValidationResult(ErrorMessage ?? $"The field {validationContext.MemberName} is required when {_otherField} is false")
                : ValidationResult.Success;
        }
    }

    public sealed class RequiredWhenUseIamRoleIsFalseAttribute : RequiredIfOtherFieldIsFalseAttribute
    {
        /// <summary>
        /// Binds the rule to a sibling property named exactly "UseIamRole".
        /// </summary>
        public RequiredWhenUseIamRoleIsFalseAttribute() : base("UseIamRole")
        {
        }
    }

    /// <summary>
    /// The value is required while the named property of the same object has a value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredIfOtherFieldIsNotNullAttribute : ValidationAttribute
    {
        private readonly string _otherField;

        public RequiredIfOtherFieldIsNotNullAttribute(string otherField) => _otherField = otherField;

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var other = validationContext.ObjectType.GetProperty(_otherField)?.GetValue(validationContext.ObjectInstance);
            // Any non-null value on the other property, even an empty string, makes this field
            // required.
            return other != null && (value == null || value is string s && string.IsNullOrWhiteSpace(s))
                ? new ValidationResult(ErrorMessage ?? $"The field {validationContext.MemberName} is required when {_otherField} has a value")
                : ValidationResult.Success;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ShouldBeValidEmailAddressIfNotNullAttribute : ValidationAttribute
    {
        /// <summary>
        /// Null and non-string values pass; only a string that MailAddress cannot parse fails.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext) =>
            value is string address && !MailAddress.TryCreate(address, out _)
                ? new ValidationResult(ErrorMessage ?? "Please provide a valid email address")
                : ValidationResult.Success;
    }
}
