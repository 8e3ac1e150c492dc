/*
 * Names a required bucket and an optional folder location, which the extension methods check and
 * return.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.oracle;

[Serializable]
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
public sealed class OracleSdkSourceMessage
{
    public required string BucketName { get; set; }
    public string FolderLocation { get; set; }
}
