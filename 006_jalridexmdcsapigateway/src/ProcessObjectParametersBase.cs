using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Html boundary type to deserialize the parameters for ProcessObjects
/// </summary>
[DataContract]
public class ProcessObjectParametersBase
{
    #region Auto properties

    /// <summary>
    ///     Storage name this process objects belong to
    /// </summary>
    [DataMember]
    [Required(ErrorMessage = "Storage name cannot be empty")]
    public string StorageName
    {
        // The Required attribute acts only where data annotations are validated; deserialization
        // alone leaves a missing name null.
        get; set;
    }
    #endregion
}
