/*
 * Data contracts for core entries and core pools in the 2.1.4, 2.1.7, 2.2.2 and 2.2.3 exports, one
 * identical pair of classes per release. A core entry points at its pool through CorePoolId, and a
 * pool carries only an id and a name.
 */
using System;
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

// Scanning engine nodes and their pools as exported by 2.1.4 to 2.2.3; the shape did not change between them.

[DataContract]
public sealed class MetaDefenderCoreLegacy214
{
    /// <summary>
    /// Id, CorePoolId, Url and Ip have setters while the rest are init-only, so only these four can
    /// change after creation.
    /// </summary>
    [DataMember] public string Id { get; set; }
    /// <summary>
    /// New against the 2.1.3 core entry, which has no pool reference.
    /// </summary>
    [DataMember] public string CorePoolId { get; set; }
    [DataMember] public string Url { get; set; }
    [DataMember] public string Ip { get; set; }
    [DataMember] public string ApiKey { get; init; }
    [DataMember] public TimeSpan Timeout { get; init; }
    [DataMember] public string UserAgent { get; init; }
    [DataMember] public string WorkflowRule { get; init; }
}

/// <summary>
/// Pools hold no list of their cores; membership lives only on each core's CorePoolId.
/// </summary>
[DataContract]
public sealed class CorePoolLegacy214
{
    [DataMember] public string Id { get; set; }
    [DataMember] public string Name { get; set; }
}

/// <summary>
/// Same members as MetaDefenderCoreLegacy214, as its own type for 2.1.7.
/// </summary>
[DataContract]
public sealed class MetaDefenderCoreLegacy217
{
    [DataMember] public string Id { get; set; }
    [DataMember] public string CorePoolId { get; set; }
    [DataMember] public string Url { get; set; }
    [DataMember] public string Ip { get; set; }
    [DataMember] public string ApiKey { get; init; }
    [DataMember] public TimeSpan Timeout { get; init; }
    [DataMember] public string UserAgent { get; init; }
    [DataMember] public string WorkflowRule { get; init; }
}

/// <summary>
/// Same as CorePoolLegacy214, for 2.1.7.
/// </summary>
[DataContract]
public sealed class CorePoolLegacy217
{
    [DataMember] public string Id { get; set; }
    [DataMember] public string Name { get; set; }
}

/// <summary>
/// Same as the 2.1.4 and 2.1.7 core entries, for 2.2.2.
/// </summary>
[DataContract]
public sealed class MetaDefenderCoreLegacy222
{
    [DataMember] public string Id { get; set; }
    [DataMember] public string CorePoolId { get; set; }
    [DataMember] public string Url { get; set; }
    [DataMember] public string Ip { get; set; }
    [DataMember] public string ApiKey { get; init; }
    [DataMember] public TimeSpan Timeout { get; init; }
    [DataMember] public string UserAgent { get; init; }
    [DataMember] public string WorkflowRule { get; init; }
}

/// <summary>
/// Same as the earlier pool records, for 2.2.2.
/// </summary>
[DataContract]
public sealed class CorePoolLegacy222
{
    [DataMember] public string Id { get; set; }
    [DataMember] public string Name { get; set; }
}

/// <summary>
/// Same as the earlier core entries, for 2.2.3.
/// </summary>
[DataContract]
public sealed class MetaDefenderCoreLegacy223
{
    [DataMember] public string Id { get; set; }
    [DataMember] public string CorePoolId { get; set; }
    [DataMember] public string Url { get; set; }
    [DataMember] public string Ip { get; set; }
    [DataMember] public string ApiKey { get; init; }
    [DataMember] public TimeSpan Timeout { get; init; }
    [DataMember] public string UserAgent { get; init; }
    [DataMember] public string WorkflowRule { get; init; }
}

/// <summary>
/// Same as the earlier pool records, for 2.2.3.
/// </summary>
[DataContract]
public sealed class CorePoolLegacy223
{
    [DataMember] public string Id { get; set; }
    [DataMember] public string Name { get; set; }
}
