/*
 * Sets how an HttpClientHandler checks server certificates, reading the
 * MD_CORE_CERTIFICATE_VALIDATION environment variable once when the handler is built. It picks one
 * of three modes: default checks, chain errors ignored, or every certificate accepted.
 */
using System;
using System.ComponentModel;
using System.Net.Http;

namespace jalridex.mdcs.common;

public sealed class CertificateValidationHandler : HttpClientHandler
{
    private const string MdCoreCertificateValidationTypeEnvName = "MD_CORE_CERTIFICATE_VALIDATION";
    public CertificateValidationHandler()
    {
        // This Enum.TryParse overload is case-sensitive. An unset or unmatched value does not
        // throw; it leaves the enum at its zero value.
        Enum.TryParse(Environment.GetEnvironmentVariable(MdCoreCertificateValidationTypeEnvName), out CertificateValidationType certificateValidationType);
        switch (certificateValidationType)
        {
            case CertificateValidationType.IgnoreChainErrors:
                ServerCertificateCustomValidationCallback = (_, _, _, sslPolicyErrors) =>
                {
                    // Only the chain-error bit is masked out, so a name mismatch or a missing
                    // certificate is still rejected. For example, ChainErrors|NameMismatch leaves
                    // NameMismatch set and returns false.
                    return (sslPolicyErrors & ~System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) == System.Net.Security.SslPolicyErrors.None;
                };
                break;
            case CertificateValidationType.IgnoreAllErrors:
                ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
                break;
            case CertificateValidationType.Default:
                break;
            // Numeric strings such as "42" parse even when no member has that value, so they end
            // up here.
            default:
                throw new InvalidEnumArgumentException(nameof(certificateValidationType), (int)certificateValidationType, typeof(CertificateValidationType));
        }
    }
}
