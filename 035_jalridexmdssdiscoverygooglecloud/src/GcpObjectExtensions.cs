/*
 * Builds a structured log template for one storage object. The four values fill the four
 * placeholders in order, and a missing Size is logged as 0 through GetValueOrDefault.
 */
using Google.Apis.Storage.v1.Data;
using jalridex.mdcs.common;
using jalridex.mdss.googlecloud;
using Object = Google.Apis.Storage.v1.Data.Object;

namespace jalridex.mdss.discovery.googlecloud.service;

internal static class GcpObjectExtensions
{
    internal static TemplateLog GetLogInfo(this Object gcpObject)
    {
        return new TemplateLog("(objectPath: {objectPath}; objectSize: {objectSize}; objectHash: {objectHash}; objectLastModified: {objectLastModified})",
        [
            gcpObject.Name,
            gcpObject.Size.GetValueOrDefault(),
            gcpObject.ETag,
            gcpObject.GetLastModifiedTime(),
        ]);
    }
}
