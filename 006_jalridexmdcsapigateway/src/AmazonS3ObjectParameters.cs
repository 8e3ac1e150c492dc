using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Html boundary type to deserialize the parameters for AmazonS3Object
/// </summary>
[DataContract]
public sealed class AmazonS3ObjectParameters : StringNormalizedParameters
{
    #region Data members

    /// <summary>
    /// Only the normalized form is stored; the raw value given to the setter is not kept.
    /// </summary>
    private string _normalizedFilePath;

    #endregion

    #region DataMember properties

    /// <summary>
    ///     FilePath object of the setting.
    /// </summary>
    [DataMember]
    public string FilePath
    {
        get => _normalizedFilePath;
        // Every assignment, deserialization included, goes through NormalizeFilePath.
        set => _normalizedFilePath = NormalizeFilePath(value);
    }

    #endregion
}
