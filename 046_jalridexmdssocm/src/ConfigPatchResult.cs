namespace jalridex.mdss.ocm;

/// <summary>
/// Body of a slot config PUT answer; the hash may be absent when the server sends it as a header.
/// </summary>
public sealed class ConfigPatchResult
{
    public string? Hash { get; init; }
}
