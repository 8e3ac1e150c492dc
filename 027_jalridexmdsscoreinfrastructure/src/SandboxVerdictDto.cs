/*
 * Sandbox verdict for a file: no threat, malicious or suspicious.
 */
namespace jalridex.mdss.core.infrastructure;

public enum SandboxVerdictDto
{
    NOTHREAT, 
    MALICIOUS, 
    SUSPICIOUS,
}
