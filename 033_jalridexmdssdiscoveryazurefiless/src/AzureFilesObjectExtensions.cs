/*
 * Builds a structured log template for a share object, pairing four placeholders with its path,
 * size, ETag and last-modified time; the ETag is logged under the objectHash name.
 */
using jalridex.mdcs.common;
using jalridex.mdss.azurefiles;

namespace jalridex.mdss.discovery.azurefiles.service
{
    internal static class AzureFilesObjectExtensions
    {
        internal static TemplateLog GetLogInfo(this AzureFilesObject azureFilesObject)
        {
            return new TemplateLog(
                @"(objectPath: {objectPath}; objectSize: {objectSize}; objectHash: {objectHash}; objectLastModified: {objectLastModified})",
                azureFilesObject.Path, azureFilesObject.Size, azureFilesObject.ETag, azureFilesObject.LastModified);
        }
    }
}
