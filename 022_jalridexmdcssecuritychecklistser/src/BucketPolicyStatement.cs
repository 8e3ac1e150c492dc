/*
 * One bucket policy statement, where Effect, Principal and Action are each held as a single
 * string.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.security.checklist.service
{
    [DataContract]
    public sealed class BucketPolicyStatement
    {
        [DataMember]
        public string Effect { get; set; }

        [DataMember]
        public string Principal { get; set; }

        [DataMember]
        public string Action { get; set; }
    }
}
