/*
 * Builds a structured log template and its arguments for an OSS object summary, covering its key,
 * size, ETag and last-modified time in UTC.
 */
using Aliyun.OSS;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal static class OssObjectSummaryExtensions
{
    internal static TemplateLog GetLogInfo(this OssObjectSummary ossObject)
    {
        // Placeholders and array entries are matched by position, so the two must change together.
        return new TemplateLog(
            "(objectPath: {objectPath}; " +
            "objectSize: {objectSize}; " +
            "objectHash: {objectHash}; " +
            "objectLastModified: {objectLastModified})",
            new object[]
            {
                ossObject.Key,
                ossObject.Size,
                ossObject.ETag,
                ossObject.LastModified.ToUniversalTime()
            });
    }
}
