/*
 * Builds a structured log template and its four values for a drive item. A missing size logs as 0,
 * and a missing last-modified time falls back to DateTimeHelper.MinValueUtc before conversion to
 * UTC.
 */
using Microsoft.Graph.Models;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;

namespace jalridex.mdss.discovery.onedrive.service;

internal static class DriveItemExtensions
{
    internal static TemplateLog GetLogInfo(this DriveItem driveItem) =>
        new("(objectPath: {objectPath}; objectSize: {objectSize}; objectHash: {objectHash}; objectLastModified: {objectLastModified})",
            new object[]
            {
                driveItem.GetFullPath(), driveItem.Size.GetValueOrDefault(), driveItem.TrimmedETag(),
                driveItem.LastModifiedDateTime.GetValueOrDefault(DateTimeHelper.MinValueUtc).UtcDateTime
            });
}
