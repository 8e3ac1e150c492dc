namespace jalridex.mdcs.common;

/// <summary>
/// How a TLS server certificate is checked. Strict, Lenient and None are the syslog setting's
/// names for the same three rules.
/// </summary>
public enum CertificateValidationType
{
    Default = 0,
    Strict = Default,
    IgnoreChainErrors = 1,
    Lenient = IgnoreChainErrors,
    IgnoreAllErrors = 2,
    None = IgnoreAllErrors,
    SaveCertificate = 3
}
