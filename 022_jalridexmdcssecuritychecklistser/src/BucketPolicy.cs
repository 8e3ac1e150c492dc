/*
 * Deserialization shape for a bucket policy JSON document, mapping its "Statement" array onto
 * Statements.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.security.checklist.service
{
    [DataContract]
    public sealed class BucketPolicy
    {
        [DataMember(Name = "Statement")]
        public IEnumerable<BucketPolicyStatement> Statements { get; set; }
    }
}
