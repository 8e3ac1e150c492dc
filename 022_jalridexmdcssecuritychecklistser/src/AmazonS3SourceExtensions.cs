/*
 * Builds the structured log template and property values that describe an S3 source: bucket "data"
 * with folder "in/" gives "bucket: {bucket}, folder: {folderLocation}" with values "data" and
 * "in/", while a blank folder drops the folder part.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.security.checklist.service
{
    internal static class AmazonS3SourceExtensions
    {
        public static TemplateLog GetLogInfo(this AmazonS3Source amazonS3Source)
        {
            return string.IsNullOrWhiteSpace(amazonS3Source.FolderLocation)
                ? new TemplateLog("bucket: {bucket}", new object[] {amazonS3Source.BucketName})
                : new TemplateLog("bucket: {bucket}, folder: {folderLocation}",
                    new object[] {amazonS3Source.BucketName, amazonS3Source.FolderLocation});
        }
    }
}
