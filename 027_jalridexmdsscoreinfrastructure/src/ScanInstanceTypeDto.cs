namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// MdCore is 0 and the default.
/// </summary>
public enum ScanInstanceTypeDto
{
    MdCore,
    MdCloud,

    // Spellings of the cloud engine that the scanning service uses.
    MDCloud = MdCloud, MetaDefenderScanCloud = MdCloud,
    // Names the workflow manager (061) uses.
    Cloud = MdCloud, PublicCloud = MdCloud, OnPremise = MdCore, MftAgent = 2,
}
