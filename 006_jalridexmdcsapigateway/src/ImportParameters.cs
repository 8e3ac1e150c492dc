/*
 * Form upload model for importing configuration: one required file, limited to a .json extension
 * and the size limit given to FormFileMaxSize.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Microsoft.AspNetCore.Http;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class ImportParameters
{
    /// <summary>
    /// With DataContract on the class, only members marked DataMember take part in data-contract
    /// serialization.
    /// </summary>
    [DataMember]
    [FormFileExtension("json")]
    [FormFileMaxSize(14365491L)]
    [Required]
    public IFormFile ConfigurationFile { get; set; }
}
