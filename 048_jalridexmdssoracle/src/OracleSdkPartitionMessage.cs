/*
 * Serializable message carrying one required partition Folder name.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.oracle;

[Serializable]
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
public class OracleSdkPartitionMessage
{
    public required string Folder { get; set; }
}
