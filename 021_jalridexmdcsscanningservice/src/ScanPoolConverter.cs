/*
 * Maps scan-pool DTOs to ScanPool entities and back, always building new objects. Pool types are
 * cast by numeric value between ScanInstanceType and ScanInstanceTypeDto.
 */
using jalridex.mdss.core.infrastructure;
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.scanning.service;

internal static class ScanPoolConverter
{

    public static ScanPool Convert(AddScanPoolDto scanPool)
    {
        // A new pool gets a time-ordered version-7 GUID; imports and ScanPoolDto conversions keep
        // the supplied id.
        var scanPoolEntity = new ScanPool
        {
            Id = Guid.CreateVersion7().ToString(),
            Name = scanPool.Name,
            ScanPoolType = (ScanInstanceType)scanPool.ScanPoolType,
            IsDefault = scanPool.IsDefault
        };

        return scanPoolEntity;
    }

    public static ScanPool Convert(ImportScanPoolDto scanPool)
    {
        var scanPoolEntity = new ScanPool
        {
            Id = scanPool.Id,
            Name = scanPool.Name,
            ScanPoolType = (ScanInstanceType)scanPool.ScanPoolType,
            IsDefault = scanPool.IsDefault
        };

        return scanPoolEntity;
    }

    public static ScanPool Convert(this ScanPoolDto scanPool)
    {
        return new ScanPool
        {
            Id = scanPool.Id,
            Name = scanPool.Name,
            ScanPoolType = (ScanInstanceType)scanPool.ScanPoolType,
            IsDefault = scanPool.IsDefault
        };
    }

    /// <summary>
    /// The instances come from the caller, not from the entity's ScanInstances collection, so the
    /// caller decides which ones are included.
    /// </summary>
    public static ScanPoolDto ConvertToDto(this ScanPool scanPool, IEnumerable<ScanInstanceDto> scanInstances)
    {
        return new ScanPoolDto
        {
            Id = scanPool.Id,
            Name = scanPool.Name,
            ScanPoolType = (ScanInstanceTypeDto)scanPool.ScanPoolType,
            IsDefault = scanPool.IsDefault,
            ScanInstances = scanInstances
        };
    }

    public static ScanPool GetUpdatedScanPool(ScanPool scanPool, UpdateScanPoolDto scanPoolDto)
    {
        // Only the name can change, and a null name keeps the old one. Timestamps, tenant id and
        // instances are left unset on the copy.
        var scanPoolEntity = new ScanPool()
        {
            Id = scanPool.Id,
            Name = scanPoolDto.Name ?? scanPool.Name,
            ScanPoolType = scanPool.ScanPoolType,
            IsDefault = scanPool.IsDefault,
        };

        return scanPoolEntity;
    }
}
