/*
 * Holds optional next and last scan times for a scheduled scan update; either may be null.
 */
using System;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
public class UpdateScheduledScanParameters
{
    public DateTime? NextScanTime { get; init; }
    public DateTime? LastScanTime { get; init; }
}
