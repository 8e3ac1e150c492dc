/*
 * Empty abstract data-contract type for legacy 300 storage sources; no members.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public abstract class StorageSourceLegacy300
{
}
