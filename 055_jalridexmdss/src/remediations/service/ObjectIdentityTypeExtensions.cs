/*
 * Gives each object identity type a lowercase label for display or logging text.
 */
using jalridex.mdcs.models;

namespace jalridex.mdss.remediations.service;

internal static class ObjectIdentityTypeExtensions
{
    /// <summary>
    /// UploadedForSanitization is labelled "temporary object" rather than after its own name.
    /// Values not listed throw ArgumentOutOfRangeException.
    /// </summary>
    public static string GetNiceName(this ObjectIdentityType type)
    {
        return type switch {
            ObjectIdentityType.Original                 => "original",
            ObjectIdentityType.SanitizedVersionOfOriginal    => "sanitized version of original object",
            ObjectIdentityType.EncryptedAfterSanitization      => "encrypted after sanitization",
            ObjectIdentityType.Decrypted                   => "decrypted",
            ObjectIdentityType.Sanitized                 => "sanitized",
            ObjectIdentityType.DeletedAfterSanitization    => "deleted after sanitization",
            ObjectIdentityType.UploadedForSanitization => "temporary object",
            ObjectIdentityType.Rolledback                   => "rolledback",
            _                           => throw new ArgumentOutOfRangeException(nameof(type))
        };
    }
}
