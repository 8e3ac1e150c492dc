/*
 * Chart data for scans. It maps each DateTime point to a popup item holding a processed-file
 * counter, a processed-file quantity and a suspicious-file count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ScanChartDataDto
    {
        #region Properties
        [DataMember]
        public Dictionary<DateTime, ScanChartPopupItemDto> ScanChartMap{ get; set; }
        #endregion
    }

    [DataContract]
    public sealed class ScanChartPopupItemDto
    {
        #region Constructor
        /// <summary>
        /// Takes the processed counter as a double and casts it to long, which drops any fraction
        /// toward zero; for example, 12.9 becomes 12. The other two values are stored unchanged.
        /// </summary>
        public ScanChartPopupItemDto(double totalProcessedFilesCounter, long suspiciousFilesCounter, long totalProcessedFilesQuantity)
        {
            TotalProcessedFilesCounter = (long)totalProcessedFilesCounter;
            SuspiciousFilesCounter = suspiciousFilesCounter;
            TotalProcessedFilesQuantity = totalProcessedFilesQuantity;
        }
        #endregion

        [DataMember]
        public long TotalProcessedFilesCounter { get; set; }

        [DataMember]
        public long TotalProcessedFilesQuantity { get; set; }

        [DataMember]
        public long SuspiciousFilesCounter { get; set; }
    }
}
