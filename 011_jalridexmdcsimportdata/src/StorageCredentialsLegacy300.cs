/*
 * Empty abstract data-contract type with no members to serialize.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public abstract class StorageCredentialsLegacy300
{
}
