/*
 * Builds a structured log template for an S3 object, with four named placeholders.
 */
using Amazon.S3.Model;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal static class S3ObjectExtensions
{
    // intenionally internal
    internal static TemplateLog GetLogInfo(this S3Object s3Object)
    {
        // The values must follow the placeholder order: key, size, ETag, then the last-modified
        // time converted to UTC.
        return new TemplateLog("(objectPath: {objectPath}; objectSize: {objectSize}; objectHash: {objectHash}; objectLastModified: {objectLastModified})",
            new object[]
            {
                s3Object.Key,
                s3Object.Size,
                s3Object.ETag,
                s3Object.LastModified.ToUniversalTime()
            });
    }
}
