/*
 * Two certificate log actions: Enabled (0) and Disabled (1).
 */
namespace jalridex.mdss.core.infrastructure;

public enum CertificateLogAction
{
    Enabled,
    Disabled
}
