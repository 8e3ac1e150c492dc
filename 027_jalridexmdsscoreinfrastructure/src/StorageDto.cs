/*
 * Models configured storage locations for transfer and JSON serialization. A base record holds the
 * fields shared by every kind of storage, and one sealed subclass per kind adds its location
 * details. Each subclass constructor first lets the base constructor copy the common fields from a
 * NewStorage, then parses the storage's Source JSON string into a kind-specific source object and
 * copies its fields. If that parse returns null, the subclass fields keep their defaults, usually
 * null. The parameterless constructors let a deserializer build instances from JSON.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure
{
    /// <summary>
    /// JsonDerivedType makes System.Text.Json treat StorageDto polymorphically. Serializing a
    /// subclass through a StorageDto reference writes the listed discriminator, and reading it back
    /// recreates that subclass; a subclass missing from this list cannot round-trip as a
    /// StorageDto.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
    [JsonDerivedType(typeof(AmazonSdkStorageDto), "AmazonSdkStorageDto")]
    [JsonDerivedType(typeof(AlibabaCloudStorageDto), "AlibabaCloudStorageDto")]
    [JsonDerivedType(typeof(AzureBlobStorageDto), "AzureBlobStorageDto")]
    [JsonDerivedType(typeof(AzureFilesStorageDto), "AzureFilesStorageDto")]
    [JsonDerivedType(typeof(BoxStorageDto), "BoxStorageDto")]
    [JsonDerivedType(typeof(GoogleCloudStorageDto), "GoogleCloudStorageDto")]
    [JsonDerivedType(typeof(GraphStorageDto), "GraphStorageDto")]
    [JsonDerivedType(typeof(SftpStorageDto), "SftpStorageDto")]
    [JsonDerivedType(typeof(SmbStorageDto), "SmbStorageDto")]
    [JsonDerivedType(typeof(NfsStorageDto), "NfsStorageDto")]
    [JsonDerivedType(typeof(MftStorageDto), "MftStorageDto")]
    [JsonDerivedType(typeof(SharepointOnPremStorageDto), "SharepointOnPremStorageDto")]
    [JsonDerivedType(typeof(FtpStorageDto), "FtpStorageDto")]
    [JsonDerivedType(typeof(OracleSdkStorageDto), "OracleSdkStorageDto")]
    public class StorageDto
    {
        public string Id { get; set; }

        public string GroupId { get; set; }

        public string AccountId { get; set; }

        public string Name { get; set; }

        public string StorageClientId { get; set; }

        /// <summary>
        /// Set through StorageTypeToStorageTypeDtoConverter when built from a NewStorage, not by
        /// copying the domain type directly.
        /// </summary>
        public StorageTypeDto StorageType { get; set; }
        
        public StorageStatus StorageStatus { get; set; }

        public string StorageFunctionality { get; set; }

        /// <summary>
        /// The NewStorage constructor never sets these three flags, so they stay false unless
        /// assigned later or read from JSON.
        /// </summary>
        public bool ScansInProgress { get; set; }

        public bool IsRtpInProgress { get; set; }

        public bool IsScheduledScanInProgress { get; set; }

        /// <summary>
        /// Needed for deserialization and object initializers; every property keeps its default
        /// value.
        /// </summary>
        public StorageDto()
        {
        }

        /// <summary>
        /// Copies the fields shared by every storage kind; each subclass constructor runs this
        /// first through base(storage) and then adds its own fields.
        /// </summary>
        public StorageDto(NewStorage storage)
        {
            Id = storage.Id;
            GroupId = storage.GroupId;
            Name = storage.Name;
            StorageClientId = storage.ClientId;
            StorageFunctionality = storage.StorageFunctionality;
            StorageType = StorageTypeToStorageTypeDtoConverter.Convert(storage.StorageType);
            // Builds a new status object instead of reusing the domain one, casting StatusType to
            // int, so the status enum becomes its numeric value.
            StorageStatus = new StorageStatus
            {
                StatusType = (int)storage.StorageStatus.StatusType,
                Message = storage.StorageStatus.Message
            };
            AccountId = storage.AccountId;
        }
    }

    [Serializable]
    public sealed class AmazonSdkStorageDto : StorageDto
    {
        public IDictionary<string, string> ServiceUrl { get; set; }

        public string BucketName { get; set; }

        public string FolderLocation { get; set; }

        public AmazonSdkStorageDto()
        {
        }

        /// <summary>
        /// Each subclass constructor follows this pattern: base fields first, then a parse of
        /// storage.Source into the kind-specific source type.
        /// </summary>
        internal AmazonSdkStorageDto(NewStorage storage) : base(storage)
        {
            AmazonS3Source? amazonS3Source = JsonParser<AmazonS3Source>.Deserialize(storage.Source);
            // If Source cannot be turned into a source object, the constructor returns early. The
            // common fields are already set, but BucketName and FolderLocation stay null.
            if (amazonS3Source == null)
            {
                return;
            }

            BucketName = amazonS3Source.BucketName;
            FolderLocation = amazonS3Source.FolderLocation;
        }
    }

    [Serializable]
    public sealed class AlibabaCloudStorageDto : StorageDto
    {
        public string BucketName { get; set; }

        public string FolderLocation { get; set; }

        public AlibabaCloudStorageDto()
        {
        }

        internal AlibabaCloudStorageDto(NewStorage storage) : base(storage)
        {
            AlibabaCloudSource? alibabaCloudSource = JsonParser<AlibabaCloudSource>.Deserialize(storage.Source);
            if (alibabaCloudSource == null)
            {
                return;
            }

            BucketName = alibabaCloudSource.BucketName;
            FolderLocation = alibabaCloudSource.FolderLocation;
        }
    }

    [Serializable]
    public sealed class AzureBlobStorageDto : StorageDto
    {
        public string Container { get; set; }

        public AzureBlobStorageDto()
        {
        }

        internal AzureBlobStorageDto(NewStorage storage) : base(storage)
        {
            AzureBlobSource? azureBlobSource = JsonParser<AzureBlobSource>.Deserialize(storage.Source);
            if (azureBlobSource == null)
            {
                return;
            }

            Container = azureBlobSource.Container;
        }
    }

    [Serializable]
    public sealed class AzureFilesStorageDto : StorageDto
    {
        public string FolderLocation { get; set; }

        public string ShareName { get; set; }

        public AzureFilesStorageDto()
        {
        }

        internal AzureFilesStorageDto(NewStorage storage) : base(storage)
        {
            AzureFilesSource? azureFilesSource = JsonParser<AzureFilesSource>.Deserialize(storage.Source);
            if (azureFilesSource == null)
            {
                return;
            }

            FolderLocation = azureFilesSource.FolderLocation;
            ShareName = azureFilesSource.ShareName;
        }
    }

    [Serializable]
    public sealed class BoxStorageDto : StorageDto
    {
        public string UserName { get; set; }

        public string GroupName { get; set; }
        
        public string UserId { get; set; }

        public string FolderPath { get; set; }

        public BoxStorageDto()
        {
        }

        /// <summary>
        /// Unlike most subclass constructors, this one is public, so code outside the assembly can
        /// build a BoxStorageDto from a NewStorage.
        /// </summary>
        public BoxStorageDto(NewStorage storage) : base(storage)
        {
            BoxSource? boxSource = JsonParser<BoxSource>.Deserialize(storage.Source);
            if (boxSource == null)
            {
                return;
            }

            UserName = boxSource.UserName;
            GroupName = boxSource.GroupName;
            UserId = boxSource.UserId;
            FolderPath = boxSource.FolderPath;
        }
    }

    [Serializable]
    public sealed class FtpStorageDto : StorageDto
    {
        public string FolderPath { get; set; }

        public FtpStorageDto()
        {
        }

        internal FtpStorageDto(NewStorage storage) : base(storage)
        {
            FtpSource? ftpSource = JsonParser<FtpSource>.Deserialize(storage.Source);
            // There are two outcomes: if the parse fails, FolderPath stays null; if it succeeds
            // but has no path, FolderPath becomes an empty string.
            if (ftpSource != null)
            {
                FolderPath = ftpSource.FolderPath ?? string.Empty;
            }
        }
    }

    [Serializable]
    public sealed class GoogleCloudStorageDto : StorageDto
    {
        public string BucketName { get; set; }

        public string FolderLocation { get; set; }

        public GoogleCloudStorageDto()
        {
        }

        internal GoogleCloudStorageDto(NewStorage storage) : base(storage)
        {
            GoogleCloudSource? googleCloudSource = JsonParser<GoogleCloudSource>.Deserialize(storage.Source);
            if (googleCloudSource == null)
            {
                return;
            }

            BucketName = googleCloudSource.BucketName;
            FolderLocation = googleCloudSource.FolderLocation;
        }
    }

    [Serializable]
    public sealed class GraphStorageDto : StorageDto
    {
        /// <summary>
        /// After a successful parse, GetPropertyOrEmpty always sets this to a non-null string,
        /// despite the nullable type.
        /// </summary>
        public string? Group { get; set; }
        public string GroupUrl { get; set; }
        public StorageMemberDto Member { get; set; }
        public string FolderLocation { get; set; }
        public GraphUserInfo UserInfo { get; set; }

        public GraphStorageDto() { }

        internal GraphStorageDto(NewStorage storage) : base(storage)
        {
            var source = JsonParser<GraphSource>.Deserialize(storage.Source);
            if (source == null)
            {
                return;
            }

            // The vendor type picks which nested object is filled. For a SharePoint vendor, Member
            // is copied and UserInfo stays null; for any other vendor, UserInfo is built and
            // Member stays null.
            if (storage.StorageType.VendorType == StorageVendorType.SharePoint)
            {
                Member = new StorageMemberDto 
                { 
                    Id = source.Member.Id, 
                    Name = source.Member.Name, 
                    NameUrl = source.Member.NameUrl 
                };
            }
            else
            {
                // If source.UserInfo is absent, the null-conditional access passes null, so Upn
                // and UserId both become empty strings instead of throwing.
                UserInfo = new GraphUserInfo
                {
                    Upn = GetPropertyOrEmpty(source.UserInfo?.Upn),
                    UserId = GetPropertyOrEmpty(source.UserInfo?.UserId)
                };
            }

            // These three fields are set for every vendor, whichever branch ran above.
            Group = GetPropertyOrEmpty(source.Group);
            FolderLocation = GetPropertyOrEmpty(source.FolderLocation);
            GroupUrl = GetPropertyOrEmpty(source.GroupUrl);
        }

        /// <summary>
        /// Turns null, empty and whitespace-only values into an empty string; for example, "  "
        /// becomes "", while " a " is kept as it is.
        /// </summary>
        private static string GetPropertyOrEmpty(string? property) 
            => string.IsNullOrWhiteSpace(property) ? string.Empty : property;
    }

    [Serializable]
    public sealed class SftpStorageDto : StorageDto
    {
        public string SharePath { get; set; }

        public SftpStorageDto()
        {
        }

        internal SftpStorageDto(NewStorage storage) : base(storage)
        {
            SftpSource? sftpSource = JsonParser<SftpSource>.Deserialize(storage.Source);
            if (sftpSource == null)
            {
                return;
            }

            SharePath = sftpSource.SharePath;
        }
    }

    [Serializable]
    public sealed class SmbStorageDto : StorageDto
    {
        public string SharePath { get; set; }

        public SmbStorageDto()
        {
        }

        internal SmbStorageDto(NewStorage storage) : base(storage)
        {
            SmbSource? smbSource = JsonParser<SmbSource>.Deserialize(storage.Source);
            if (smbSource == null)
            {
                return;
            }

            SharePath = smbSource.SharePath;
        }
    }

    [Serializable]
    public sealed class NfsStorageDto : StorageDto
    {
        public string User { get; set; }

        public string SharePath { get; set; }

        public NfsStorageDto()
        {
        }

        internal NfsStorageDto(NewStorage storage) : base(storage)
        {
            NfsSource? source = JsonParser<NfsSource>.Deserialize(storage.Source);
            if (source == null)
            {
                return;
            }
            
            SharePath = source.SharePath;
        }
    }

    [Serializable]
    public sealed class MftStorageDto : StorageDto
    {
        public string FolderLocation { get; set; }

        public string ScanUsers { get; set; }

        public MftStorageDto()
        {
        }

        internal MftStorageDto(NewStorage storage) : base(storage)
        {
            MftSource? mftSource = JsonParser<MftSource>.Deserialize(storage.Source);
            if (mftSource == null)
            {
                return;
            }

            // Only FolderLocation falls back to an empty string; ScanUsers keeps whatever the
            // source holds, including null.
            FolderLocation = mftSource.FolderLocation ?? string.Empty;
            ScanUsers = mftSource.ScanUsers;
        }
    }

    [Serializable]
    public sealed class SharepointOnPremStorageDto : StorageDto
    {
        public string DocumentLibrary { get; set; }

        public string DocumentLibraryUrl { get; set; }

        public string FolderLocation { get; set; }

        public SharepointOnPremStorageDto()
        {
        }

        internal SharepointOnPremStorageDto(NewStorage storage) : base(storage)
        {
            
            SharepointOnPremSource? sharepointOnPremSource = JsonParser<SharepointOnPremSource>.Deserialize(storage.Source);
            if (sharepointOnPremSource == null)
            {
                return;
            }

            // All three fields fall back to an empty string when the parsed source leaves them
            // null.
            DocumentLibrary = sharepointOnPremSource.DocumentLibrary ?? string.Empty;
            DocumentLibraryUrl = sharepointOnPremSource.DocumentLibraryUrl ?? string.Empty;
            FolderLocation = sharepointOnPremSource.FolderLocation ?? string.Empty;
        }
    }

    [Serializable]
    public sealed class OracleSdkStorageDto : StorageDto
    {
        public string BucketName { get; set; }

        public string FolderLocation { get; set; }

        public OracleSdkStorageDto()
        {
        }

        internal OracleSdkStorageDto(NewStorage storage) : base(storage)
        {
            OracleSdkSource? source = JsonParser<OracleSdkSource>.Deserialize(storage.Source);
            if (source == null)
            {
                return;
            }

            BucketName = source.BucketName;
            FolderLocation = source.FolderLocation;
        }
    }
}
