/*
 * Binds and validates the parameters for an Azure Files storage request. Each string setter stores
 * its value after StringNormalizedParameters normalizes it, so the getters never return the raw
 * input. AccountName, AccountKey and ShareName are required, each with its own message, and
 * FolderLocation is optional.
 */
namespace jalridex.mdcs.api.gateway;

using Newtonsoft.Json;

using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

[DataContract]
public sealed class AzureFilesStorageParameters : StorageParametersBase
{
    /// <summary>
    /// These backing fields are set only through the setters, so they hold only normalized values.
    /// </summary>
    private string _normalizedAccountName;
    private string _normalizedAccountKey;
    private string _normalizedShareName;
    private string _normalizedFolderLocation;

    [DataMember]
    [Required(ErrorMessage = "Account Name cannot be null")]
    public string AccountName
    {
        get
        {
            return _normalizedAccountName;
        }

        set
        {
            _normalizedAccountName = StringNormalizedParameters.NormalizeParameterString(value);
        }
    }

    [DataMember]
    [Required(ErrorMessage = "Account Key cannot be null")]
    public string AccountKey
    {
        get
        {
            return _normalizedAccountKey;
        }

        set
        {
            _normalizedAccountKey = StringNormalizedParameters.NormalizeParameterString(value);
        }
    }

    [DataMember]
    [Required(ErrorMessage = "Share Name cannot be null")]
    public string ShareName
    {
        get
        {
            return _normalizedShareName;
        }

        set
        {
            _normalizedShareName = StringNormalizedParameters.NormalizeParameterString(value);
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
            // Folder location is normalized twice: the general string rule runs first and the
            // folder-specific rule works on its result.
            _normalizedFolderLocation = StringNormalizedParameters.NormalizeFolderLocation(StringNormalizedParameters.NormalizeParameterString(value));
        }
    }
}
