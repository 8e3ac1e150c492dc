/*
 * Abstract base for the provider-specific credential classes; it declares no members.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public abstract class StorageCredentialsLegacy214
{
    protected StorageCredentialsLegacy214() {}
}
