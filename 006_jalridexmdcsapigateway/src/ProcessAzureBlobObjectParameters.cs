using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Html boundary type to deserialize the parameters for ProcessAzureBlobObject
/// </summary>
[DataContract]
public sealed class ProcessAzureBlobObjectParameters : ProcessObjectParametersBase
{
    #region Auto properties

    /// <summary>
    ///     List of parameters of process objects from azure blob
    /// </summary>
    [DataMember]
    public IEnumerable<AzureBlobObjectParameters> Items
    {
        // No constructor sets this, so Items stays null when the input leaves it out, unlike the
        // Amazon parameters.
        get; set;
    }

    #endregion
}
