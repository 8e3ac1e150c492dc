/*
 * Serializable message type with no properties.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.oracle;

[Serializable]
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
public sealed class OracleSdkStorageFunctionalityMessage
{
}
