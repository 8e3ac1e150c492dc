using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Html boundary type to deserialize the parameters for ProcessAmazonSkdObject
/// </summary>
[DataContract]
public sealed class ProcessAmazonSdkObjectParameters : ProcessObjectParametersBase
{
    #region Auto properties

    /// <summary>
    ///     List of parameters of process objects from amazon
    /// </summary>
    [DataMember]
    public IEnumerable<AmazonS3ObjectParameters> Items
    {
        get;
        set;
    }

    #endregion

    /// <summary>
    /// Starts with an empty list so Items is not null when the input leaves it out.
    /// </summary>
    public ProcessAmazonSdkObjectParameters()
    {
        Items = new List<AmazonS3ObjectParameters>();
    }
}
