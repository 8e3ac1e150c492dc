/*
 * Six certificate failure codes as string constants; the Cert keys in UiLocalizationKey repeat the
 * same literals after REST_API_MSG_ without referencing these, so an edit must be made in both
 * places.
 */
namespace jalridex.mdcs.scanning;

public static class TlsErrorCodes
{
    public const string NameMismatch       = "CERT_NAME_MISMATCH";
    public const string IncompleteChain    = "CERT_INCOMPLETE_CHAIN";
    public const string UnknownCa          = "CERT_UNKNOWN_CA";
    public const string Revoked            = "CERT_REVOKED";
    public const string TimeInvalid        = "CERT_TIME_INVALID";
    public const string SelfSigned         = "CERT_SELF_SIGNED";
}
