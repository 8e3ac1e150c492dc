/*
 * Holds display names for the built-in DLP regex policies as compile-time string constants, so
 * callers share one spelling for each policy label.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.statistics;

/// <summary>
/// Display names for built-in DLP regex policies.
/// </summary>
internal static class DlpRegexDisplayName
{
    public const string FullName = "Full name";
    public const string USAddress = "U.S. Address";
    public const string DateOfBirth = "Date of Birth";
    /// <summary>
    /// The DD/MM and MM/DD constants are separate labels that differ only in day and month order.
    /// </summary>
    public const string DateOfBirthDDMM = "Date of Birth DD/MM";
    public const string DateOfBirthMMDD = "Date of Birth MM/DD";
    public const string USPhoneNumber = "U.S. Phone Number";
    public const string Email = "Email";
    public const string USBankAccountNumber = "U.S. Bank Account number";
    public const string USPassportNumber = "U.S. Passport number";
}
