/*
 * Carries the only tenant field that can be updated, the customer name, with validation attributes
 * that reject missing or blank values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.core.infrastructure
{
    /// <summary>
    /// Tenant data transfer object used for tenant updates
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "DTO class with no logic to test")]
    public sealed class TenantUpdateDto
    {
        /// <summary>
        /// RegularExpressionAttribute treats null and empty as valid, so Required catches those
        /// cases. The lookahead pattern then rejects whitespace-only input such as "   ", while
        /// "North" passes.
        /// </summary>
        [Required(ErrorMessage = "CustomerName cannot be null")]
        [RegularExpression(@"^(?!\s*$).+", ErrorMessage = "CustomerName must not be empty or whitespace.")]
        [Display(Description = "Customer name")]
        public required string CustomerName { get; init; }
    }
}
