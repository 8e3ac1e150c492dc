/*
 * Request body for an SMB storage, with a helper that turns the share path into an absolute Uri.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class SmbStorageParameters : StorageParametersBase
    {
        [DataMember]
        [Required]
        public string SharePath { get; set; }

        [DataMember]
        public string User { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        [Required]
        public StorageVendorType StorageVendorType { get; set; }

        /// <summary>
        /// Reads \\server\share\folder or smb://server/share/folder; null when no host can be read.
        /// </summary>
        internal Uri GetUriFromSharePath()
        {
            if (string.IsNullOrWhiteSpace(SharePath))
            {
                return null;
            }

            var path = SharePath.Trim().Replace('\\', '/');
            if (!path.Contains("://"))
            {
                path = "smb://" + path.TrimStart('/');
            }

            return Uri.TryCreate(path, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host) ? uri : null;
        }
    }
}
