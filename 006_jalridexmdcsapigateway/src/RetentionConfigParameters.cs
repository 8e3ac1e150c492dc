/*
 * Request body for updating retention: audit days and a required nested report-retention object.
 * Both day counts are limited by Range checks.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class RetentionConfigParameters
    {
        #region Properties
        /// <summary>
        /// Range is inclusive: 10 and 50000 pass, while 9 or 50001 fail with the given message.
        /// </summary>
        [DataMember]
        [Range(10, 50000, ErrorMessage = "Number of days for retention should be between 10 and 50000")]
        public int RetentionAuditDays { get; set; }

        [DataMember]
        [Required(ErrorMessage = "ReportRetentionParameters cannot be missing")]
        public ReportRetentionParameters ReportRetention { get; set; }
        #endregion
    }

    [DataContract]
    public sealed class ReportRetentionParameters
    {
        #region Properties
        [DataMember]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// This range does not depend on IsEnabled. When validated, a disabled report retention
        /// still needs a day count from 10 to 50000.
        /// </summary>
        [DataMember]
        [Range(10, 50000, ErrorMessage = "Number of days for retention should be between 10 and 50000")]
        public int RetentionDays { get; set; }
        #endregion
    }
}
