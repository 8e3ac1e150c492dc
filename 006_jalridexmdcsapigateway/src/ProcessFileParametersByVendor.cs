/*
 * Request bodies for processing files per storage vendor, plus two internal filter records. The
 * three public classes share ProcessFileParametersBase, and each carries its own list of vendor
 * items. Box also carries a filter type and a list of id pairs. The filter classes are init-only,
 * so their values are fixed once an object initializer sets them.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ProcessAmazonS3FileParameters : ProcessFileParametersBase
    {
        /// <summary>
        /// The initializer gives an empty list to any instance made through the constructor.
        /// </summary>
        [DataMember]
        public IEnumerable<AmazonS3FileParameters> Items { get; set; } = new List<AmazonS3FileParameters>();
    }

    [DataContract]
    public sealed class AmazonS3FileParameters
    {
        [DataMember]
        public string FilePath { get; set; }
    }

    [DataContract]
    public sealed class ProcessAzureBlobFileParameters : ProcessFileParametersBase
    {
        [DataMember]
        public IEnumerable<AzureBlobFileParameters> Items { get; set; } = new List<AzureBlobFileParameters>();
    }

    [DataContract]
    public sealed class AzureBlobFileParameters
    {
        [DataMember]
        public string FilePath { get; set; }

        [DataMember]
        public string ContainerName { get; set; }
    }

    [DataContract]
    public sealed class ProcessBoxFileParameters : ProcessFileParametersBase
    {
        [DataMember]
        public BoxFilterType FilterType { get; set; }

        [DataMember]
        public IEnumerable<BoxFileParameters> Items { get; set; } = new List<BoxFileParameters>();

        /// <summary>
        /// The tuple element names FileId and UserId exist only in C# source; at run time the
        /// elements are Item1 and Item2.
        /// </summary>
        [DataMember]
        public List<(string FileId, string UserId)> BoxIdsCollection { get; set; } = new();
    }

    internal sealed class BoxFileFilter
    {
        public BoxFilterType Filter { get; init; }
        public string FilePath { get; init; }
        public string UserName { get; init; }
        public string GroupName { get; init; }
        public string FileId { get; init; }
        public string UserId { get; init; }
    }

    internal sealed class OneDriveFileFilter
    {
        public OneDriveFilterType Filter { get; init; }
        public string FilePath { get; init; }
        public string UserPrincipalName { get; init; }
        public string GroupName { get; init; }
        public string FileId { get; init; }
        public string DriveId { get; init; }
    }
}
