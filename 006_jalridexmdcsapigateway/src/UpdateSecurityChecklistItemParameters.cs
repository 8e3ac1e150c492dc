/*
 * Request body naming a checklist item by Id together with the IsEnabled value to set for it.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class UpdateSecurityChecklistItemParameters
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public bool IsEnabled { get; set; }
    }
}
