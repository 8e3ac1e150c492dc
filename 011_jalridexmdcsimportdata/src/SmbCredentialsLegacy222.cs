using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

/// <summary>
/// Network share credentials of a 2.2.2 export, shared by SMB, Dell Isilon and Azure Files entries.
/// </summary>
[DataContract]
public sealed class SmbCredentialsLegacy222 : StorageCredentialsLegacy222
{
    [DataMember]
    public string User { get; set; }

    [DataMember]
    public string Password { get; set; }

    [DataMember]
    public string Server { get; set; }
}
