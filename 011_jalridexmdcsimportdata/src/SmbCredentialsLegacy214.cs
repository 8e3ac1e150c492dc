using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

/// <summary>
/// Network share credentials of a 2.1.4 export, shared by SMB, Dell Isilon and Azure Files entries.
/// </summary>
[DataContract]
public sealed class SmbCredentialsLegacy214 : StorageCredentialsLegacy214
{
    [DataMember]
    public string User { get; set; }

    [DataMember]
    public string Password { get; set; }

    [DataMember]
    public string Server { get; set; }
}
