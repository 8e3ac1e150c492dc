/*
 * Serializable storage metadata: a parent folder path plus a list of Metadata entries, each of
 * which must have both Key and Value set at initialization.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.oracle;

[Serializable]
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
public sealed class OracleSdkObjectStorageMetadata
{
    public string ParentFolderPath { get; set; }
    public IList<Metadata> Metadata { get; set; }
}

[Serializable]
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
public sealed class Metadata
{
    public required string Key { get; set; }
    public required string Value { get; set; }
}
