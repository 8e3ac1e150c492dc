/*
 * List of scans with a separate TotalCount. It does not derive from RestResponse, so it carries no
 * response key or message.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class EnumerateScansDto
    {
        #region Properties
        [DataMember]
        public IEnumerable<ScanDto> Entries { get; set; }

        [DataMember]
        public long TotalCount { get; set; }
        #endregion
    }
}
