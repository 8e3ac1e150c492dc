/*
 * Internal init-only settings shared by the create and test commands, filled by the static
 * converters on the public add-or-update request.
 */
using System;

namespace jalridex.mdcs.api.gateway;

public class MetaDefenderCoreBaseCommandRequest
{
    internal string Id { get; init; }
    internal string Url { get; init; }
    internal string ApiKey { get; init; }
    internal TimeSpan? Timeout { get; init; }
    internal string UserAgent { get; init; }
    internal string WorkflowRule { get; init; }
    internal string CorePoolId { get; init; }
}
