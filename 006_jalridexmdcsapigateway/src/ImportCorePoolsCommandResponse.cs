namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Define the response for the <see cref="ImportCorePoolsCommandRequest"/>.
/// </summary>
internal sealed class ImportCorePoolsCommandResponse : RestResponse
{
    /// <summary>
    /// The empty core pools imported.
    /// </summary>
    public IEnumerable<string> EmptyCorePoolsIds { get; init; }
}
