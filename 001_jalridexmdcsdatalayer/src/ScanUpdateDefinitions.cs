/*
 * Builds single-field MongoDB updates for a scan record: discovery and scanning states, start and
 * stop times, execution id, and stats. Each returns an unapplied definition that can be merged
 * with others through Combine, so all the changes land in one atomic write on a document.
 */
using MongoDB.Driver;
using jalridex.mdcs.models;
using System;

namespace jalridex.mdcs.data.layer;

public static class ScanUpdateDefinitions
{
    public static UpdateDefinition<Scan> DiscoveryState(DiscoveryState discoveryState)
    {
        return Builders<Scan>.Update.Set(e => e.DiscoveryState, discoveryState);
    }

    public static UpdateDefinition<Scan> ScanningState(ScanningState scanningState)
    {
        return Builders<Scan>.Update.Set(e => e.ScanningState, scanningState);
    }

    public static UpdateDefinition<Scan> StopTime(DateTime stopTime)
    {
        return Builders<Scan>.Update.Set(e => e.StopTime, stopTime);
    }

    public static UpdateDefinition<Scan> StartTime(DateTime startTime)
    {
        return Builders<Scan>.Update.Set(e => e.StartTime, startTime);
    }

    public static UpdateDefinition<Scan> ExecutionId(string executionId)
    {
        return Builders<Scan>.Update.Set(e => e.ExecutionId, executionId);
    }

    /// <summary>
    /// Internal to the assembly; it replaces the whole embedded stats object rather than updating
    /// individual counters.
    /// </summary>
    internal static UpdateDefinition<Scan> ScanStats(ScanStats scanStats)
    {
        return Builders<Scan>.Update.Set(e => e.ScanStats, scanStats);
    }
}
