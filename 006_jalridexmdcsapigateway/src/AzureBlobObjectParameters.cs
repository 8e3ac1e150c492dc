using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Html boundary type to deserialize the parameters for AzureBlobObject
/// </summary>
[DataContract]
public sealed class AzureBlobObjectParameters
{
    #region Auto properties

    /// <summary>
    ///     ObjectPath object of the setting.
    /// </summary>
    [DataMember]
    public string ObjectPath
    {
        // Stored exactly as given; no path normalization is applied here.
        get;
        set;
    }

    #endregion
}
