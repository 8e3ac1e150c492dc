/*
 * Maps scan-instance DTOs to ScanInstance entities and back. Entities are always built as new
 * objects, so an update produces a fresh copy that merges non-empty DTO values over the stored
 * ones. Instance types are converted by numeric cast, so the entity and DTO enums must keep
 * matching values.
 */
using jalridex.mdss.core.infrastructure;
using System;

namespace jalridex.mdcs.scanning.service;

internal static class ScanInstanceConverter
{

    public static ScanInstance Convert(AddScanInstanceDto scanInstance)
    {
        // New instances get a time-ordered version-7 GUID, a normalized URL, and a one-hour
        // timeout when none is given.
        var scanInstanceEntity = new ScanInstance
        {
            Id = Guid.CreateVersion7().ToString(),
            ScanPoolId = scanInstance.ScanPoolId,
            Url = NormalizeUrl(scanInstance.Url),
            ApiKey = scanInstance.ApiKey,
            Timeout = scanInstance.Timeout ?? TimeSpan.FromHours(1),
            ScanInstanceType = (ScanInstanceType)scanInstance.ScanInstanceType
        };

        return scanInstanceEntity;
    }
    public static ScanInstance Convert(ImportScanInstanceDto scanInstance)
    {
        // Imports keep the supplied id and use the URL exactly as given, without normalization.
        var scanInstanceEntity = new ScanInstance
        {
            Id = scanInstance.Id,
            ScanPoolId = scanInstance.ScanPoolId,
            Url = scanInstance.Url,
            ApiKey = scanInstance.ApiKey,
            Timeout = scanInstance.Timeout,
            ScanInstanceType = (ScanInstanceType)scanInstance.ScanInstanceType
        };

        return scanInstanceEntity;
    }

    public static ScanInstanceDto ConvertToDto(this ScanInstance scanInstance)
    {
        return new ScanInstanceDto
        {
            Id = scanInstance.Id,
            ScanPoolId = scanInstance.ScanPoolId,
            Url = scanInstance.Url,
            ApiKey = scanInstance.ApiKey,
            Timeout = scanInstance.Timeout,
            ScanInstanceType = (ScanInstanceTypeDto)scanInstance.ScanInstanceType
        };
    }

    public static ScanInstance GetUpdatedScanInstance(ScanInstance scanInstance, UpdateScanInstanceDto scanInstanceDto)
    {
        // Id, pool and type never change. A blank URL, or a null key or timeout, keeps the stored
        // value. CreatedAt, LastUpdated and TenantId are not copied to the new object.
        var scanInstanceEntity = new ScanInstance()
        {
            Id = scanInstance.Id,
            ScanPoolId = scanInstance.ScanPoolId,

            Url = !string.IsNullOrWhiteSpace(scanInstanceDto.Url) ? NormalizeUrl(scanInstanceDto.Url) : scanInstance.Url,
            ApiKey = scanInstanceDto.ApiKey ?? scanInstance.ApiKey,
            Timeout = scanInstanceDto.Timeout ?? scanInstance.Timeout,
            ScanInstanceType = scanInstance.ScanInstanceType
        };

        return scanInstanceEntity;
    }

    public static string NormalizeUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return string.Empty;

        if (url.EndsWith('/'))
            return url.ToLowerInvariant();

        return url.ToLowerInvariant() + "/";
    }
}
