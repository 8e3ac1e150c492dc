/*
 * Identifies one remediation action by its id, its type and its metadata string, all required.
 */
using System;

namespace jalridex.mdss.remediations;

[Serializable]
public class RemediationActionDetails
{
    public required string ActionId { get; set; }
    public required RemediationActionType ActionType { get; set; }
    public required string ActionMetadata { get; set; }
}
