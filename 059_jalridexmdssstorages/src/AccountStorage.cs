/*
 * Holds a required autodiscovery source name and an optional URL for it.
 */
using System;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class AccountStorage
{
    public required string AutodiscoverySource { get; set; }
    public string? AutodiscoverySourceUrl { get; set; }
}
