/*
 * Bundles a storage name with its Box source and credentials as one data contract.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.box;

[DataContract]
internal sealed class BoxStorageMessage
{
    public BoxStorageMessage(string name, BoxSourceMessage boxStorageSource, BoxCredentialsMessage boxStorageCredentials)
    {
        Name = name;
        BoxStorageSource = boxStorageSource;
        BoxStorageCredentials = boxStorageCredentials;
    }

    [DataMember(Name = "Name")]
    public string Name { get; set; }

    /// <summary>
    /// The explicit names make Source and StorageCredentials the serialized names, not the property
    /// names.
    /// </summary>
    [DataMember(Name = "Source")]
    public BoxSourceMessage BoxStorageSource { get; set; }

    [DataMember(Name = "StorageCredentials")]
    public BoxCredentialsMessage BoxStorageCredentials { get; set; }
}
