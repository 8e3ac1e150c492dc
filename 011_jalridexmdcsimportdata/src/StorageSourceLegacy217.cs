/*
 * Empty abstract base of the SMB and Azure Blob source types.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public abstract class StorageSourceLegacy217
    {
    }
}
