/*
 * Actions taken on a file after scanning, with failed post actions recorded as their type and
 * exception text.
 */
using System.Collections.Generic;

namespace jalridex.mdcs.models
{
    public sealed class Remediation
    {
        public bool IsTagged { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsMoved { get; set; }
        public DeepCdr DeepCdr { get; set; } = new ();
        /// <summary>
        /// The Deep CDR object and the failure list are created up front, so a new Remediation
        /// never starts with them null.
        /// </summary>
        public IList<PostActionFailedInformation> PostActionFailedInformation { get; set; } = new List<PostActionFailedInformation>();
    }

    public sealed class PostActionFailedInformation
    {
        public PostActionType PostActionType { get; init; }
        public string Exception { get; init; }
    }
}
