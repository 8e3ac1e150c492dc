/*
 * Request body for processing OneDrive files. It holds a filter type, file items (each with path,
 * user principal name and group) and pairs of certificate thumbprint and client id.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ProcessOneDriveFileParameters : ProcessFileParametersBase
    {
       [DataMember]
        public OneDriveFilterType FilterType { get; set; }

        [DataMember]
        public IEnumerable<OneDriveFileParameters> Items { get; set; }

        [DataMember]
        public List<(string certificateThumbprint, string clientId)> OneDriveIdsCollection { get; set; }

        /// <summary>
        /// Starts both lists empty, so an instance built through this constructor has empty
        /// collections rather than null ones when the body omits those fields.
        /// </summary>
        public ProcessOneDriveFileParameters()
        {
            OneDriveIdsCollection = new List<(string certificateThumbprint, string clientId)>();
            Items = new List<OneDriveFileParameters>();
        }
    }
    [DataContract]
    public sealed class OneDriveFileParameters
    {
        [DataMember]
        public string FilePath { get; set; }

        [DataMember]
        public string UserPrincipalName { get; set; }

        [DataMember]
        public string GroupName { get; set; }
    }
}
