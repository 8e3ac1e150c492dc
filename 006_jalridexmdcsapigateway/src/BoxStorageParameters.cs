/*
 * Data contract for Box storage settings: an uploaded credentials file, a user name, a folder path
 * and a group name. Only FolderPath is normalized on assignment.
 */
using Microsoft.AspNetCore.Http;
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class BoxStorageParameters : StorageParametersBase
    {
        private string _normalizedFolderPath;

        [FormFileMaxSize(1048576)]
        [FormFileExtension("json")]
        [DataMember]
        public IFormFile Credentials { get; set; }

        /// <summary>
        /// UserName becomes required as soon as FolderPath holds a value. While FolderPath is null,
        /// UserName may be omitted.
        /// </summary>
        [RequiredIfOtherFieldIsNotNull(nameof(FolderPath), ErrorMessage = "The field UserName cannot be null if FolderPath has value")]
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string FolderPath
        {
            get => _normalizedFolderPath;
            set => _normalizedFolderPath = StringNormalizedParameters.NormalizeFolderPath(StringNormalizedParameters.NormalizeParameterString(value));
        }

        [DataMember]
        public string GroupName { get; set; }
    }
}
