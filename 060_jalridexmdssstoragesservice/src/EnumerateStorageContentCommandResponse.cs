using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace Jalridex.MDss.Storages.Service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class EnumerateStorageContentCommandResponse : MDcs.Common.HandlerResponse
{
    /// <summary>
    /// Null unless the worker reported success.
    /// </summary>
    public IEnumerable<JsonElement>? ContentCollection { get; set; }
}
