/*
 * Request bodies for file processing. The base requires a storage name, and the legacy form adds a
 * required list of file paths.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public class ProcessFileParametersBase
    {
        /// <summary>
        /// Required also rejects empty and whitespace-only strings, because AllowEmptyStrings
        /// defaults to false.
        /// </summary>
        [DataMember]
        [Required(ErrorMessage = "Storage name cannot be empty")]
        public string StorageName { get; set; }
    }

    [DataContract]
    public sealed class ProcessFileParametersLegacy : ProcessFileParametersBase
    {
        /// <summary>
        /// Required only rejects a null collection; an empty array still passes validation.
        /// </summary>
        [DataMember]
        [Required(ErrorMessage = "You have to specify an array of file paths")]
        public IEnumerable<string> FilePaths { get; set; }
    }
}
