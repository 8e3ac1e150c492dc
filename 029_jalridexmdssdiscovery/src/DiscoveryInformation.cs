/*
 * Describes one unit of discovery work as a small class hierarchy. A base type holds the mode,
 * storage protocol, scan partition and passwords, and four sealed subtypes cover database, object,
 * directory and whole-storage discovery. Each subtype's parameterless constructor stamps the
 * matching DiscoveryMode, so the mode agrees with the concrete type when an object is built that
 * way, though the setter still allows a later change. System.Text.Json reads and writes the
 * concrete type through a discriminator equal to the subtype's name, while Newtonsoft.Json goes
 * through a custom converter.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace jalridex.mdss.discovery
{
    /// <summary>
    /// Renaming a subtype changes its discriminator text, so payloads already serialized under the
    /// old name would no longer map to that subtype.
    /// </summary>
    [Serializable]
    [JsonDerivedType(typeof(DirectoryDiscoveryInformation), nameof(DirectoryDiscoveryInformation))]
    [JsonDerivedType(typeof(ObjectDiscoveryInformation), nameof(ObjectDiscoveryInformation))]
    [JsonDerivedType(typeof(StorageDiscoveryInformation), nameof(StorageDiscoveryInformation))]
    [JsonDerivedType(typeof(ObjectDatabaseDiscoveryInformation), nameof(ObjectDatabaseDiscoveryInformation))]
    [Newtonsoft.Json.JsonConverter(typeof(DiscoveryInformationJsonConverter))]
    public class DiscoveryInformation
    {
        public DiscoveryMode DiscoveryMode { get; set; }

        public StorageProtocolType StorageProtocolType { get; set; }

        public string? ScanPartition { get; set; }

        /// <summary>
        /// Starts as an empty collection rather than null; the DefaultValue attribute marks empty
        /// as the default for serializers that honour it.
        /// </summary>
        [DefaultValue(new string[0])]
        public IEnumerable<string> Passwords { get; set; } = [];
    }

    [Serializable]
    public sealed class ObjectDatabaseDiscoveryInformation : DiscoveryInformation
    {
        public ObjectDatabaseDiscoveryInformation()
        {
            DiscoveryMode = DiscoveryMode.Database;
        }

        public ObjectDiscoveryType ObjectDiscoveryType { get; set; }
    }

    [Serializable]
    public sealed class ObjectDiscoveryInformation : DiscoveryInformation
    {
        public ObjectDiscoveryInformation()
        {
            DiscoveryMode = DiscoveryMode.Object;
        }

        public required string ObjectMetadata { get; set; }

        public string? FileScannedNotificationMetadata { get; set; }

        public ObjectDiscoveryType ObjectDiscoveryType { get; set; }
    }

    [Serializable]
    public sealed class DirectoryDiscoveryInformation : DiscoveryInformation
    {
        public DirectoryDiscoveryInformation()
        {
            DiscoveryMode = DiscoveryMode.Directory;
        }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public DirectoryDiscoveryInformation(string directoryDetails, string? scanExecutionId, StorageProtocolType storageProtocolType) : this()
        {
            DirectoryDetails = directoryDetails;
            ScanExecutionId = scanExecutionId ?? string.Empty;
            StorageProtocolType = storageProtocolType;
        }

        public required string DirectoryDetails { get; set; }

        public required string ScanExecutionId { get; set; }

        /// <summary>
        /// Level of the folder below the scanned root (0 for a root); each worker gives a subfolder
        /// its parent's depth plus one.
        /// </summary>
        public int Depth { get; set; }
    }

    [Serializable]
    public sealed class StorageDiscoveryInformation : DiscoveryInformation
    {
        public StorageDiscoveryInformation()
        {
            DiscoveryMode = DiscoveryMode.Storage;
        }
    }
}
