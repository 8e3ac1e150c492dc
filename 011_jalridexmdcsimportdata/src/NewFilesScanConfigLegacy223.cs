/*
 * Data contract for the 2.2.3 new-files scan switch and its start date.
 */
using System;
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class NewFilesScanConfigLegacy223
{
    [DataMember]
    public bool IsEnabled { get; set; }

    [DataMember]
    public DateTime StartDate { get; set; }
}
