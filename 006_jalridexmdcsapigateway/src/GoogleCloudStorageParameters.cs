/*
 * Binds and validates Google Cloud storage request parameters. The bucket name and folder location
 * are normalized in their setters, so their getters return the normalized form. Credentials must
 * be supplied unless UseAdc is true.
 */
namespace jalridex.mdcs.api.gateway;

using Microsoft.AspNetCore.Http;

using Newtonsoft.Json;

using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

[DataContract]
public sealed class GoogleCloudStorageParameters : StorageParametersBase
{
    private string _normalizedBucketName;
    private string _normalizedFolderLocation;

    /// <summary>
    /// Credentials is an uploaded file and is not normalized; it must have a json extension and
    /// pass the 1,048,576 FormFileMaxSize limit.
    /// </summary>
    [DataMember]
    [RequiredIfOtherFieldIsFalse("UseAdc", ErrorMessage = "The field Credentials cannot be null if UseAdc is false")]
    [FormFileMaxSize(1_048_576)]
    [FormFileExtension("json")]
    public IFormFile Credentials { get; set; }

    [DataMember]
    [Required(ErrorMessage = "Bucket Name can not be null")]
    public string BucketName
    {
        get
        {
            return _normalizedBucketName;
        }

        set
        {
            _normalizedBucketName = StringNormalizedParameters.NormalizeParameterString(value);
        }
    }

    [DataMember]
    public string FolderLocation
    {
        get
        {
            return _normalizedFolderLocation;
        }

        set
        {
            // Folder location passes the general string rule first and then the folder-specific
            // rule.
            _normalizedFolderLocation = StringNormalizedParameters.NormalizeFolderLocation(StringNormalizedParameters.NormalizeParameterString(value));
        }
    }

    [DataMember]
    [Required]
    public bool UseAdc { get; set; }
}
