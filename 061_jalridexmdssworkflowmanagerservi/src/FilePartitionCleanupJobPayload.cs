/*
 * Holds the single retention cutoff time that a file partition cleanup job receives, and callers
 * must set it on creation.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class FilePartitionCleanupJobPayload
{
    public required DateTime RetentionDateTime { get; set; }
}
