/*
 * Builds MongoDB updates on the scan schedules array embedded in a storage record's scan config.
 * They either remove schedules by id or overwrite the next-scan time, the last-scan time or the
 * whole entry of one matched schedule.
 */
using System;
using System.Collections.Generic;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

/// <summary>
/// FirstMatchingElement() renders the positional "$" operator, so these updates change only
/// the schedule matched by the query's filter on the array.
/// </summary>
public static class ScanScheduleUpdateDefinitions
{
    /// <summary>
    /// Pulls every array element whose Id is in the given set. Ids that are not present are
    /// ignored, and an empty set removes nothing.
    /// </summary>
    internal static UpdateDefinition<Storage> DeleteScanSchedules(IEnumerable<string> scanScheduleIds)
    {
        return Builders<Storage>.Update
            .PullFilter(e => e.ScanConfig.ScanSchedules, Builders<ScanSchedule>.Filter.In(e => e.Id, scanScheduleIds));
    }

    public static UpdateDefinition<Storage> ScanScheduleNextScanTime(DateTime nextScanTime)
    {
        return Builders<Storage>.Update
            .Set(e => e.ScanConfig.ScanSchedules.FirstMatchingElement().NextScanTime, nextScanTime);
    }
    
    public static UpdateDefinition<Storage> ScanScheduleLastScanTime(DateTime lastScanTime)
    {
        return Builders<Storage>.Update
            .Set(e => e.ScanConfig.ScanSchedules.FirstMatchingElement().LastScanTime, lastScanTime);
    }
    
    /// <summary>
    /// Replaces the matched element wholesale, so every field of the stored schedule takes the
    /// value of the supplied object.
    /// </summary>
    public static UpdateDefinition<Storage> ScanSchedule(ScanSchedule scanSchedule)
    {
        return Builders<Storage>.Update
            .Set(e => e.ScanConfig.ScanSchedules.FirstMatchingElement(), scanSchedule);
    }
}
