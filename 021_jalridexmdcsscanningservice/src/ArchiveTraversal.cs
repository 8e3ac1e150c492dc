using System;
using System.Collections.Generic;
using System.Net.Http;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning.service
{
    /// <summary>
    /// Result of fetching a single node during archive traversal: the raw response body,
    /// its parse, and the node's child data ids.
    /// </summary>
    internal sealed record ArchiveNodeFetchResult(
        string ResponseString,
        CoreScanResultRest Result,
        IReadOnlyList<string> ChildDataIds)
    {
        /// <summary>
        /// A node that couldn't be fetched: empty body, no parse, no children.
        /// </summary>
        public static ArchiveNodeFetchResult Failed() =>
            new(ResponseString: string.Empty, Result: null, ChildDataIds: Array.Empty<string>());
    }

    /// <summary>
    /// Per-layer shape data: the layer's id, its child data ids and whether it was fetched.
    /// </summary>
    internal sealed record ArchiveHandoffLayer(
        string RowId,
        IReadOnlyList<string> ChildDataIds,
        bool Fetched);

    /// <summary>
    /// Data handed from the coordinator to the worker: the total leaf count, the leaf-id list
    /// and each layer's shape data, keyed by id.
    /// </summary>
    internal sealed record ArchiveHandoff(
        int? Total,
        IReadOnlyList<string> LeafIds,
        IReadOnlyDictionary<string, ArchiveHandoffLayer> Layers
    );

    /// <summary>
    /// Context object for archive traversal - encapsulates the state that was previously passed as individual parameters.
    /// </summary>
    internal sealed record WalkContext(
        HttpClient RestClient,
        string BaseUrl,
        string ScanResultId,
        string Cookie,
        string ApiKey,
        string TenantId,
        WalkOutcome Outcome,
        WalkMetrics Metrics
    );
}
