/*
 * Certificate log type enum whose only member is SslCertificate, value 0.
 */
namespace jalridex.mdss.core.infrastructure;

public enum CertificateLogType
{
    SslCertificate
}
