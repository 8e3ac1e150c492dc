/*
 * Describes one discovered object for a scan: identity, location, hash, size, storage metadata and
 * timestamps, all taken through a primary constructor. The required strings throw
 * ArgumentNullException when null, while id, storage location and display path are optional.
 * GetLogInfo turns the object into a structured log template, which Filtering uses when it reports
 * a skipped object.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery
{
    [Serializable]
    public sealed class ObjectInformation(string scanId, string name, string path, string hash,
        long size, string objectStorageMetadata, DateTime created, DateTime lastModified, string? id = null,
        string? storageLocation = null, string? pathForDisplay = null)
    {
        public string ScanId { get; set; } = scanId ?? throw new ArgumentNullException(nameof(scanId));

        public string Name { get; set; } = name ?? throw new ArgumentNullException(nameof(name));

        public string Path { get; set; } = path ?? throw new ArgumentNullException(nameof(path));

        public string Hash { get; set; } = hash ?? throw new ArgumentNullException(nameof(hash));

        /// <summary>
        /// Size is stored as given, with no range check; Filtering compares it against the
        /// workflow's size window.
        /// </summary>
        public long Size { get; set; } = size;

        public string ObjectStorageMetadata { get; set; } = objectStorageMetadata ?? throw new ArgumentNullException(nameof(objectStorageMetadata));

        public DateTime Created { get; set; } = created;

        public DateTime LastModified { get; set; } = lastModified;

        public string? Id { get; set; } = id;

        public string? StorageLocation { get; set; } = storageLocation;

        public string? PathForDisplay { get; set; } = pathForDisplay;
    }

    public static class ObjectInformationExtensions
    {
        public static TemplateLog GetLogInfo(this ObjectInformation objectBase)
        {
            // Placeholders are filled by position, so the order of the array must follow the order
            // of the names in the template.
            return new TemplateLog("(objectName: {objectName}; objectPath: {objectPath}; objectSize: {objectSize}; objectHash: {objectHash}; objectLastModified: {objectLastModified})",
                new object[]
                {
                    objectBase.Name,
                    objectBase.Path,
                    objectBase.Size,
                    objectBase.Hash,
                    objectBase.LastModified
                });
        }
    }
}
