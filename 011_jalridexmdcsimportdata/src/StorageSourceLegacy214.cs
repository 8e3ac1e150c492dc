/*
 * Abstract base for the provider-specific source classes; it declares no members.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public abstract class StorageSourceLegacy214
{
    protected StorageSourceLegacy214() {}
}
