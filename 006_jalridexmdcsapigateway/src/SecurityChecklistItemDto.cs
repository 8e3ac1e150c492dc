/*
 * One security checklist item as sent to clients: id, title, status and priority enums, an enabled
 * flag, a guidance link and a failure-reason string.
 */
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class SecurityChecklistItemDto
    {
        #region Properties
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public SecurityChecklistItemTitle Title { get; set; }

        [DataMember]
        public SecurityChecklistItemStatus Status { get; set; }

        [DataMember]
        public SecurityChecklistPriority Priority { get; set; }

        [DataMember]
        public bool IsEnabled { get; set; }

        [DataMember]
        public string HowToFixLink { get; set; }

        [DataMember]
        public string FailureReason { get; set; }
        #endregion
    }
}
