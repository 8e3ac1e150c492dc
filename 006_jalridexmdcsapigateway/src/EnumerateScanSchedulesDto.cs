/*
 * List response for scan schedules. It holds Entries, a separate TotalCount that need not equal
 * the number of entries, and CreatedByUsers offered as filter options.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class EnumerateScanSchedulesDto : RestResponse
    {
        #region Properties

         [DataMember]
        public IEnumerable<ScanScheduleDto> Entries { get; set; }

        [DataMember]
        public long TotalCount { get; set; }

        #region Filter options
        [DataMember]
        public IEnumerable<string> CreatedByUsers { get; set; }
        #endregion

        /// <summary>
        /// Hides the base Result and is not serialized. It separates success from a missing storage
        /// or a missing user.
        /// </summary>
        internal ResultType Result { get; init; }
        #endregion

        #region Public enums
        internal enum ResultType
        {
            Success,

            StorageNotFound,

            UserNotFound
        }
        #endregion
    }
}
