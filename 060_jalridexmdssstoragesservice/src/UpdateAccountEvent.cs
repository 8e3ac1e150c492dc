/*
 * Log-capable bus message with a required account id and a required UpdateAccountInformation
 * payload, both set through an object initializer.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public class UpdateAccountEvent : EventBusInternalLogMessage
{
    public required string AccountId { get; set; }
    public required UpdateAccountInformation AccountInformation { get; set; }
}
