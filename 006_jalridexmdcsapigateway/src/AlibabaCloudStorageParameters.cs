/*
 * Binds and validates the parameters for an Alibaba Cloud storage request. Each string setter
 * stores its value after StringNormalizedParameters normalizes it, so the getters return the
 * normalized form and never the raw input. Endpoint and BucketName are always required.
 * AccessKeyId and AccessKeySecret are required only when UseRamRole is false, and FolderLocation
 * is optional.
 */
namespace jalridex.mdcs.api.gateway;

using Newtonsoft.Json;

using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

[DataContract]
public sealed class AlibabaCloudStorageParameters : StorageParametersBase
{
    /// <summary>
    /// These backing fields are written only by the setters, so they hold only normalized values.
    /// </summary>
    private string _normalizedEndpoint;
    private string _normalizedAccessKeyId;
    private string _normalizedAccessKeySecret;
    private string _normalizedBucketName;
    private string _normalizedFolderLocation;

    [DataMember]
    [Required]
    public string Endpoint
    {
        get
        {
            return _normalizedEndpoint;
        }

        set
        {
            _normalizedEndpoint = StringNormalizedParameters.NormalizeParameterString(value);
        }
    }

    [DataMember]
    [RequiredIfOtherFieldIsFalse("UseRamRole", ErrorMessage = "The field AccessKeyId cannot be null if UseRamRole is false")]
    public string AccessKeyId
    {
        get
        {
            return _normalizedAccessKeyId;
        }

        set
        {
            _normalizedAccessKeyId = StringNormalizedParameters.NormalizeParameterString(value);
        }
    }

    [DataMember]
    [RequiredIfOtherFieldIsFalse("UseRamRole", ErrorMessage = "The field AccessKeySecret cannot be null if UseRamRole is false")]
    public string AccessKeySecret
    {
        get
        {
            return _normalizedAccessKeySecret;
        }

        set
        {
            _normalizedAccessKeySecret = StringNormalizedParameters.NormalizeParameterString(value);
        }
    }

    [DataMember]
    [Required]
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
            // Folder location goes through the general string normalization first and then the
            // folder-specific one, so the folder rule works on text that is already normalized.
            _normalizedFolderLocation = StringNormalizedParameters.NormalizeFolderLocation(StringNormalizedParameters.NormalizeParameterString(value));
        }
    }

    [DataMember]
    [Required]
    public bool UseRamRole { get; set; }
}
