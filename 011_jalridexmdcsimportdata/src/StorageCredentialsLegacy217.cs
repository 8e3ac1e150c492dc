/*
 * Empty abstract base of the SMB, OneDrive and Azure Blob credential types.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public abstract class StorageCredentialsLegacy217
    {
    }
}
