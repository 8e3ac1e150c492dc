using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// This event represents a logical message that signifies the updating of an account.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class AccountUpdatedEvent : EventBusInternalMessage
{
    /// <summary>
    /// The account ID
    /// </summary>
    public required string AccountId { get; set; }

    /// <summary>
    /// The account to update
    /// </summary>
    public required AccountDto Account { get; set; }
}
