/*
 * Empty payload type for an object identity cleanup job; it carries no data.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class ObjectIdentityCleanupJobPayload
{
}
