/*
 * Retention settings response. It holds audit retention days and a nested report-retention switch
 * with its own day count, plus an internal Success or NotFound outcome.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class RetentionConfigDto : RestResponse
    {
        #region Properties
        [DataMember]
        public int RetentionAuditDays { get; set; }

        [DataMember]
        public ReportRetentionDto ReportRetentionConfiguration { get; set; }

        /// <summary>
        /// Hides the base Result, so setting it leaves RestResponse.Result at its default, Success.
        /// </summary>
        internal ResultType Result { get; init; }
        #endregion

        #region Public enums
        internal enum ResultType
        {
            Success,

            NotFound
        }
        #endregion
    }

    [DataContract]
    public sealed class ReportRetentionDto
    {
        #region Properties
        [DataMember]
        public bool IsEnabled { get; set; }

        [DataMember]
        public int RetentionDays { get; set; }
        #endregion
    }
}
