/*
 * Internal log-capable bus message with a required group id and a required UpdateGroupInformation
 * payload, both set through an object initializer.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal class UpdateGroupEvent : EventBusInternalLogMessage
{
    public required string GroupId { get; set; }
    public required UpdateGroupInformation GroupInformation { get; set; }
}
