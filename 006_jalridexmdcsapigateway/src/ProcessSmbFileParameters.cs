/*
 * Request body for processing SMB files: the inherited required storage name plus items that each
 * carry a file path. It also defines an internal validation result that adds an SmbFile to the
 * storage validation result.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ProcessSmbFileParameters : ProcessFileParametersBase
    {
        [DataMember]
        public IEnumerable<SmbFileParameters> Items { get; set; }

        /// <summary>
        /// Starts Items as an empty list, so an instance built through this constructor has no null
        /// Items when the body omits that field.
        /// </summary>
        public ProcessSmbFileParameters()
        {
            Items = new List<SmbFileParameters>();
        }
    }

    [DataContract]
    public sealed class SmbFileParameters
    {
        [DataMember]
        public string FilePath { get; set; }
    }

    internal sealed class SmbFileValidationResult : StorageValidationResult
    {
        public mdcs.smb.client.SmbFile SmbFile { get; init; }
    }
}
