/*
 * Defines the data-contract shapes used to carry settings in and out: a family of Legacy313
 * classes for storage import requests, scan and remediation settings, scanner endpoints,
 * notifications and SMTP, next to ImportExportSettings and the StorageImportRequest records. Every
 * type is plain data with no behavior. The only logic is constructors and property initializers
 * that give nested objects fresh instances, so code that builds these objects with new does not
 * meet null children. Each storage request pairs a storage-type marker with a credentials object
 * and a source object. Storage kinds that share a protocol reuse one credentials or source class,
 * so a change to that class reaches every kind that uses it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{

    /// <summary>
    /// Represents the credentials needed to access storages.
    /// </summary>
    [DataContract]
    public abstract class StorageCredentialsLegacy313
    {
    }

    /// <summary>
    /// Source configuration.
    /// </summary>
    [DataContract]
    public abstract class StorageSourceLegacy313
    {
    }

    /// <summary>
    /// Legacy Azure Blob import request. The storage-type marker gets a fresh instance when the
    /// object is constructed, while credentials and source stay null until assigned or
    /// deserialized. The same pattern holds for every Legacy313 request class below.
    /// </summary>
    [DataContract]
    public sealed class AzureBlobStorageImportRequestLegacy313 : StorageImportRequestLegacy313
    {
        [DataMember]
        public AzureBlobStorageType AzureBlobStorageType { get; set; } = new AzureBlobStorageType();

        [DataMember]
        public AzureBlobCredentialsLegacy313 AzureBlobCredentials { get; set; }

        [DataMember]
        public AzureBlobSourceLegacy313 AzureBlobSource { get; set; }

    }

    /// <summary>
    /// Holds a tenant, client and secret plus the account name. All four are plain strings marked
    /// as data members, so ClientSecret is written out whenever the object is serialized.
    /// </summary>
    [DataContract]
    public sealed class AzureBlobCredentialsLegacy313 : StorageCredentialsLegacy313
    {
        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public string ClientSecret { get; set; }

        [DataMember]
        public string StorageAccount { get; set; }
    }

    /// <summary>
    /// The source holds only the container name. Unlike the S3, Alibaba and Google sources, it has
    /// no FolderLocation.
    /// </summary>
    [DataContract]
    public sealed class AzureBlobSourceLegacy313 : StorageSourceLegacy313
    {
        [DataMember]
        public string Container { get; set; }
    }

    /// <summary>
    /// The SMB request follows the same shape as the Blob one. Its credential and source types are
    /// also used by the Dell Isilon request below.
    /// </summary>
    [DataContract]
    public sealed class SmbStorageImportRequestLegacy313 : StorageImportRequestLegacy313
    {
        [DataMember]
        public SmbCompatibleStorageType SmbCompatibleStorageType { get; set; } = new SmbCompatibleStorageType();

        [DataMember]
        public SmbCredentialsLegacy313 SmbCredentials { get; set; }

        [DataMember]
        public SmbSourceLegacy313 SmbSource { get; set; }
    }

    /// <summary>
    /// Reuses SmbCredentialsLegacy313 and SmbSourceLegacy313, so any field added to those SMB types
    /// also appears under DellIsilonCredentials and DellIsilonSource. Only the storage-type marker
    /// and the property names tell the two kinds apart.
    /// </summary>
    [DataContract]
    public sealed class DellIsilonStorageImportRequestLegacy313 : StorageImportRequestLegacy313
    {
        [DataMember]
        public DellIsilonStorageType DellIsilonStorageType { get; set; } = new DellIsilonStorageType();

        [DataMember]
        public SmbCredentialsLegacy313 DellIsilonCredentials { get; set; }

        [DataMember]
        public SmbSourceLegacy313 DellIsilonSource { get; set; }
    }

    [DataContract]
    public sealed class AzureFilesStorageImportRequestLegacy313 : StorageImportRequestLegacy313
    {
        [DataMember]
        public AzureFilesStorageType AzureFilesStorageType { get; set; } = new AzureFilesStorageType();

        [DataMember]
        public AzureFilesCredentialsLegacy313 AzureFilesCredentials { get; set; }

        [DataMember]
        public AzureFilesSourceLegacy313 AzureFilesSource { get; set; }
    }

    /// <summary>
    /// Account name, key and share name all sit in the credentials object, so the share is fixed
    /// here and the matching source adds only a folder location.
    /// </summary>
    [DataContract]
    public sealed class AzureFilesCredentialsLegacy313 : StorageCredentialsLegacy313
    {
        [DataMember]
        public string AccountName { get; set; }

        [DataMember]
        public string AccountKey { get; set; }

        [DataMember]
        public string ShareName { get; set; }
    }

    [DataContract]
    public sealed class AzureFilesSourceLegacy313 : StorageCredentialsLegacy313
    {
        [DataMember]
        public string FolderLocation { get; set; }
    }

    /// <summary>
    /// The server is kept with the user and password rather than in the source, which leaves
    /// SmbSourceLegacy313 holding only the share path.
    /// </summary>
    [DataContract]
    public sealed class SmbCredentialsLegacy313 : StorageCredentialsLegacy313
    {
        [DataMember]
        public string User { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Server { get; set; }
    }

    [DataContract]
    public sealed class SmbSourceLegacy313 : StorageSourceLegacy313
    {
        [DataMember]
        public string SharePath { get; set; }
    }

    /// <summary>
    /// The OneDrive request pairs its marker with tenant-based credentials and a group-based
    /// source.
    /// </summary>
    [DataContract]
    public sealed class OneDriveStorageImportRequestLegacy313 : StorageImportRequestLegacy313
    {
        [DataMember]
        public OneDriveStorageType OneDriveStorageType { get; set; } = new OneDriveStorageType();

        [DataMember]
        public OneDriveCredentialsLegacy313 OneDriveCredentials { get; set; }

        [DataMember]
        public OneDriveSourceLegacy313 OneDriveSource { get; set; }
    }

    /// <summary>
    /// Uses the same tenant, client and secret trio as the Blob credentials but has no storage
    /// account. The source names a group instead of a container.
    /// </summary>
    [DataContract]
    public sealed class OneDriveCredentialsLegacy313 : StorageCredentialsLegacy313
    {
        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public string ClientSecret { get; set; }
    }

    [DataContract]
    public sealed class OneDriveSourceLegacy313 : StorageSourceLegacy313
    {
        [DataMember]
        public string Group { get; set; }
    }

    /// <summary>
    /// This class and the Amazon S3 request below share AmazonSdkCredentialsLegacy313 and
    /// AmazonS3SourceLegacy313. They differ only in their storage-type marker and property names,
    /// and a DataMember without an explicit Name serializes under the property name.
    /// </summary>
    [DataContract]
    public sealed class S3CompatibleStorageImportRequestLegacy313 : StorageImportRequestLegacy313
    {
        [DataMember]
        public S3CompatibleStorageType S3CompatibleStorageType { get; set; } = new S3CompatibleStorageType();

        [DataMember]
        public AmazonSdkCredentialsLegacy313 S3CompatibleCredentials { get; set; }

        [DataMember]
        public AmazonS3SourceLegacy313 S3CompatibleSource { get; set; }
    }

    [DataContract]
    public sealed class AmazonS3StorageImportRequestLegacy313 : StorageImportRequestLegacy313
    {
        [DataMember]
        public AmazonS3StorageType AmazonS3StorageType { get; set; } = new AmazonS3StorageType();

        [DataMember]
        public AmazonSdkCredentialsLegacy313 AmazonSdkCredentials { get; set; }

        [DataMember]
        public AmazonS3SourceLegacy313 AmazonS3Source { get; set; }
    }

    /// <summary>
    /// The service URL, region endpoint and key pair sit beside UseIamRole and AssumeRoleArn. The
    /// class itself checks no combination of these, so any subset may be filled.
    /// </summary>
    [DataContract]
    public sealed class AmazonSdkCredentialsLegacy313 : StorageCredentialsLegacy313
    {
        [DataMember]
        public string ServiceUrl { get; set; }

        [DataMember]
        public string AccessKeyId { get; set; }

        [DataMember]
        public string SecretAccessKey { get; set; }

        [DataMember]
        public string RegionEndpoint { get; set; }

        /// <summary>
        /// This is a bool, so an instance that never sets it reads false.
        /// </summary>
        [DataMember]
        public bool UseIamRole { get; set; }

        [DataMember]
        public string AssumeRoleArn { get; set; }
    }

    [DataContract]
    public sealed class AmazonS3SourceLegacy313 : StorageSourceLegacy313
    {
        [DataMember]
        public string BucketName { get; set; }

        [DataMember]
        public string FolderLocation { get; set; }
    }

    /// <summary>
    /// The Box request follows the shared pattern with Box-specific credentials and source.
    /// </summary>
    [DataContract]
    public sealed class BoxStorageImportRequestLegacy313 : StorageImportRequestLegacy313
    {
        [DataMember]
        public BoxStorageType BoxStorageType { get; set; } = new BoxStorageType();

        [DataMember]
        public BoxCredentialsLegacy313 BoxCredentials { get; set; }

        [DataMember]
        public BoxSourceLegacy313 BoxSource { get; set; }
    }

    /// <summary>
    /// Holds a client id and secret pair, the enterprise id, and JWT key material: a private key,
    /// its password and a public key id. All are unvalidated strings serialized as data members.
    /// </summary>
    [DataContract]
    public sealed class BoxCredentialsLegacy313 : StorageCredentialsLegacy313
    {
        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public string ClientSecret { get; set; }

        [DataMember]
        public string EnterpriseId { get; set; }

        [DataMember]
        public string PrivateKey { get; set; }

        [DataMember]
        public string JwtPrivateKeyPassword { get; set; }

        [DataMember]
        public string JwtPublicKeyId { get; set; }
    }

    /// <summary>
    /// Identifies a user by both UserName and UserId alongside a folder path. Neither takes
    /// precedence within this class.
    /// </summary>
    [DataContract]
    public sealed class BoxSourceLegacy313 : StorageSourceLegacy313
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string FolderPath { get; set; }
    }

    [DataContract]
    public sealed class AlibabaCloudStorageImportRequestLegacy313 : StorageImportRequestLegacy313
    {
        [DataMember]
        public AlibabaCloudStorageType AlibabaCloudStorageType { get; set; } = new AlibabaCloudStorageType();

        [DataMember]
        public AlibabaCloudCredentialsLegacy313 AlibabaCloudCredentials { get; set; }

        [DataMember]
        public AlibabaCloudSourceLegacy313 AlibabaCloudSource { get; set; }
    }

    /// <summary>
    /// Has the same outline as the Amazon credentials, with an endpoint, a key pair and a
    /// UseRamRole flag, but no region or role identifier.
    /// </summary>
    [DataContract]
    public sealed class AlibabaCloudCredentialsLegacy313 : StorageCredentialsLegacy313
    {
        [DataMember]
        public string Endpoint { get; set; }

        [DataMember]
        public string AccessKeyId { get; set; }

        [DataMember]
        public string AccessKeySecret { get; set; }

        [DataMember]
        public bool UseRamRole { get; set; }
    }

    [DataContract]
    public sealed class AlibabaCloudSourceLegacy313 : StorageSourceLegacy313
    {
        [DataMember]
        public string BucketName { get; set; }

        [DataMember]
        public string FolderLocation { get; set; }
    }

    [DataContract]
    public sealed class GoogleCloudStorageImportRequestLegacy313 : StorageImportRequestLegacy313
    {
        [DataMember]
        public GoogleCloudStorageType GoogleCloudStorageType { get; set; } = new GoogleCloudStorageType();

        [DataMember]
        public GoogleCloudCredentialsLegacy313 GoogleCloudCredentials { get; set; }

        [DataMember]
        public GoogleCloudSourceLegacy313 GoogleCloudSource { get; set; }
    }

    /// <summary>
    /// Holds a Json string and a UseAdc flag. No member enforces that only one of them is used, so
    /// both or neither may be set.
    /// </summary>
    [DataContract]
    public sealed class GoogleCloudCredentialsLegacy313 : StorageCredentialsLegacy313
    {
        [DataMember]
        public string Json { get; set; }

        [DataMember]
        public bool UseAdc { get; set; }
    }

    [DataContract]
    public sealed class GoogleCloudSourceLegacy313 : StorageSourceLegacy313
    {
        [DataMember]
        public string BucketName { get; set; }

        [DataMember]
        public string FolderLocation { get; set; }
    }

    [DataContract]
    public sealed class ScanConfigLegacy313
    {
        /// <summary>
        /// Fills every nested member except CorePoolId, so an instance made with new has non-null
        /// real-time and post-action configs and an empty schedule list. A serializer that creates
        /// objects without running constructors, as DataContractSerializer does, skips this step,
        /// and members absent from the input then stay null.
        /// </summary>
        public ScanConfigLegacy313()
        {
            RealTimeScanConfig = new RealTimeScanConfigLegacy313();
            PostActionsScanConfig = new PostActionsScanConfigLegacy313();
            ScanSchedules = new List<ScanSchedule>();
        }

        [DataMember]
        public RealTimeScanConfigLegacy313 RealTimeScanConfig { get; set; }

        [DataMember]
        public IList<ScanSchedule> ScanSchedules { get; set; }

        [DataMember]
        public PostActionsScanConfigLegacy313 PostActionsScanConfig { get; set; }

        /// <summary>
        /// Refers to a pool by id string only. Nothing in these types checks that a
        /// CorePoolLegacy313 with that Id exists.
        /// </summary>
        [DataMember]
        public string CorePoolId { get; set; }
    }
    [DataContract]
    public sealed class RealTimeScanConfigLegacy313
    {
        [DataMember]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// This is a non-nullable DateTime, so when it is never set it reads DateTime.MinValue
        /// rather than null.
        /// </summary>
        [DataMember]
        public System.DateTime StartDate { get; set; }

        [DataMember]
        public RealTimeHandlingType HandlingType { get; set; }
    }

    [DataContract]
    public sealed class PostActionsScanConfigLegacy313
    {
        /// <summary>
        /// Follows the same constructor pattern as the scan config. FileTaggingConfig and
        /// DeepCdrConfig are used directly, without Legacy313 wrappers, while the move/delete
        /// config gets its legacy shape.
        /// </summary>
        public PostActionsScanConfigLegacy313()
        {
            FileTaggingConfig = new FileTaggingConfig();
            DeepCdrConfig = new DeepCdrConfig();
            MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy313();
        }

        [DataMember]
        public FileTaggingConfig FileTaggingConfig { get; set; }

        [DataMember]
        public DeepCdrConfig DeepCdrConfig { get; set; }

        [DataMember]
        public MoveDeleteRemediationConfigLegacy313 MoveDeleteRemediationConfig { get; set; }
    }

    [DataContract]
    public sealed class MoveDeleteRemediationConfigLegacy313
    {
        /// <summary>
        /// Creates all three remediation configs and the configurable strategy.
        /// ConfigurableBlockingStrategy is init-only, so outside this constructor code can only set
        /// it in an object initializer. BlockingStrategy is not touched here and keeps its type's
        /// default until assigned.
        /// </summary>
        public MoveDeleteRemediationConfigLegacy313()
        {
            AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy313();
            SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy313();
            BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy313();
            ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy313();
        }

        [DataMember]
        public BlockedFileRemediationConfigLegacy313 BlockedFileRemediationConfig { get; set; }

        [DataMember]
        public SanitizedFileRemediationConfigLegacy313 SanitizedFileRemediationConfig { get; set; }

        [DataMember]
        public AllowedFileRemediationConfigLegacy313 AllowedFileRemediationConfig { get; set; }

        [DataMember]
        public FileBlockingStrategy BlockingStrategy { get; set; }

        [DataMember]
        public ConfigurableBlockingStrategyLegacy313 ConfigurableBlockingStrategy { get; init; }
    }

    /// <summary>
    /// Non-sealed base for the blocked, sanitized and allowed remediation configs. No constructor
    /// creates MoveRemediationStorageConfig, so it stays null until assigned, even on the instances
    /// built by MoveDeleteRemediationConfigLegacy313. Only the blocked-file variant adds a member,
    /// its handling type.
    /// </summary>
    [DataContract]
    public class RemediationConfigLegacy313
    {
        [DataMember]
        public bool IsEnabled { get; set; }

        [DataMember]
        public MoveRemediationStorageConfigLegacy313 MoveRemediationStorageConfig { get; set; }
    }

    /// <summary>
    /// Names a move destination by storage, user and location ids. KeepFolderStructure is false
    /// unless set.
    /// </summary>
    [DataContract]
    public sealed class MoveRemediationStorageConfigLegacy313
    {
        [DataMember]
        public string StorageId { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string LocationId { get; set; }

        [DataMember]
        public bool KeepFolderStructure { get; set; }
    }
    [DataContract]
    public sealed class BlockedFileRemediationConfigLegacy313 : RemediationConfigLegacy313
    {
        [DataMember]
        public MoveDeleteRemediationHandlingType BlockedFileHandlingType { get; set; }
    }

    [DataContract]
    public sealed class AllowedFileRemediationConfigLegacy313 : RemediationConfigLegacy313 { }

    [DataContract]
    public sealed class SanitizedFileRemediationConfigLegacy313 : RemediationConfigLegacy313 { }

    /// <summary>
    /// Holds two independent flags that both read false on a freshly constructed instance, which is
    /// what the MoveDeleteRemediationConfigLegacy313 constructor produces.
    /// </summary>
    [DataContract]
    public sealed class ConfigurableBlockingStrategyLegacy313
    {
        [DataMember]
        public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }

        [DataMember]
        public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
    }

    /// <summary>
    /// Id, CorePoolId, Url and Ip can be changed after construction. ApiKey, Timeout, UserAgent and
    /// WorkflowRule are init-only. Timeout is a TimeSpan, so an unset value is zero rather than
    /// null.
    /// </summary>
    [DataContract]
    public sealed class MetaDefenderCoreLegacy313
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string CorePoolId { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Ip { get; set; }

        [DataMember]
        public string ApiKey { get; init; }

        [DataMember]
        public System.TimeSpan Timeout { get; init; }

        [DataMember]
        public string UserAgent { get; init; }

        [DataMember]
        public string WorkflowRule { get; init; }
    }

    [DataContract]
    public sealed class CorePoolLegacy313
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// Groups the three notification configs under one id. There is no constructor, so each of them
    /// stays null until assigned.
    /// </summary>
    [DataContract]
    public sealed class EmailNotificationsConfigLegacy313
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public GeneratedReportNotificationsConfigLegacy313 GeneratedReportNotificationsConfig { get; set; }

        [DataMember]
        public UserRequestNotificationsConfigLegacy313 UserRequestNotificationsConfig { get; set; }

        [DataMember]
        public BlockedFileNotificationsConfigLegacy313 BlockedFileNotificationsConfig { get; set; }
    }

    /// <summary>
    /// Shared base providing only IsEnabled. User-request notifications add nothing to it, while
    /// the report and blocked-file variants each add an init-only RecipientsType of their own type.
    /// </summary>
    [DataContract]
    public abstract class NotificationsConfigBaseLegacy313
    {
        [DataMember]
        public bool IsEnabled { get; set; }
    }

    [DataContract]
    public sealed class GeneratedReportNotificationsConfigLegacy313 : NotificationsConfigBaseLegacy313
    {
        [DataMember]
        public GeneratedReportNotificationsRecipientsType RecipientsType { get; init; }
    }

    [DataContract]
    public sealed class UserRequestNotificationsConfigLegacy313 : NotificationsConfigBaseLegacy313 { }

    [DataContract]
    public sealed class BlockedFileNotificationsConfigLegacy313 : NotificationsConfigBaseLegacy313
    {
        [DataMember]
        public BlockedFileNotificationsRecipientsType RecipientsType { get; init; }
    }

    /// <summary>
    /// Only Id can change after construction. Every connection and sender field is init-only. Port
    /// is an int, so an unset port reads 0.
    /// </summary>
    [DataContract]
    public sealed class SmtpLegacy313
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Host { get; init; }

        [DataMember]
        public string BaseUrl { get; init; }

        [DataMember]
        public int Port { get; init; }

        [DataMember]
        public string SenderAddress { get; init; }

        [DataMember]
        public string SenderName { get; init; }

        [DataMember]
        public string Domain { get; init; }

        [DataMember]
        public string Username { get; init; }

        [DataMember]
        public string Password { get; init; }

        [DataMember]
        public SecureSocketOption SecureSocketOption { get; init; }

        [DataMember]
        public bool IgnoreCertWarnings { get; init; }

        [DataMember]
        public bool IsSmtpEnabled { get; init; }
    }

    /// <summary>
    /// Top-level container for exported settings. Its storage collections use the request types
    /// without the Legacy313 suffix, and every collection is null unless assigned.
    /// </summary>
    [DataContract]
    public sealed class ImportExportSettings
    {
        [DataMember]
        public IEnumerable<BoxStorageImportRequest> BoxStorages { get; set; }

        [DataMember]
        public IEnumerable<AmazonS3StorageImportRequest> AmazonS3Storages { get; set; }

        [DataMember]
        public IEnumerable<S3CompatibleStorageImportRequest> S3CompatibleStorages { get; set; }

        [DataMember]
        public IEnumerable<OneDriveStorageImportRequest> OneDriveStorages { get; set; }

        [DataMember]
        public IEnumerable<AzureBlobStorageImportRequest> AzureBlobStorages { get; set; }

        [DataMember]
        public IEnumerable<AzureFilesStorageImportRequest> AzureFilesStorages { get; set; }

        [DataMember]
        public IEnumerable<DellIsilonStorageImportRequest> DellIsilonStorages { get; set; }

        [DataMember]
        public IEnumerable<SmbStorageImportRequest> SmbStorages { get; set; }

        [DataMember]
        public IEnumerable<AlibabaCloudStorageImportRequest> AlibabaCloudStorages { get; set; }

        [DataMember]
        public IEnumerable<GoogleCloudStorageImportRequest> GoogleCloudStorages { get; set; }

        [DataMember]
        public IEnumerable<MetaDefenderCore> MetaDefenderCores { get; set; }

        [DataMember]
        public IEnumerable<CorePool> CorePools { get; set; }

        /// <summary>
        /// With EmitDefaultValue = false, a null Smtp, ActivationKey or EmailNotificationsConfig is
        /// left out of the serialized output. The collections and Version, which keep the default,
        /// are written even when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Smtp Smtp { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string ActivationKey { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public EmailNotificationsConfig EmailNotificationsConfig { get; set; }

        [DataMember]
        public string Version { get; set; }
    }

    /// <summary>
    /// Base record for the current request shapes. As a record it compares by value, and its
    /// init-only members let callers make modified copies with with-expressions. ScanConfig starts
    /// as a new instance, while Id, ClientId and Name stay null until given.
    /// </summary>
    [DataContract]
    public record StorageImportRequest
    {
        [DataMember]
        public ScanConfig ScanConfig { get; init; } = new ScanConfig();

        [DataMember]
        public string Id { get; init; }

        [DataMember]
        public string ClientId { get; init; }

        [DataMember]
        public string Name { get; init; }
    }


    /// <summary>
    /// Represents an Azure Blob storage resource.
    /// </summary>
    [DataContract]
    public sealed record AzureBlobStorageImportRequest : StorageImportRequest
    {
        /// <summary>
        /// Unlike AzureBlobStorageImportRequestLegacy313, the storage-type marker has no
        /// initializer here and keeps its type's default unless set. Credentials and source use the
        /// unsuffixed AzureBlobCredentials and AzureBlobSource types.
        /// </summary>
        [DataMember]
        public AzureBlobStorageType AzureBlobStorageType { get; init; }

        [DataMember]
        public AzureBlobCredentials AzureBlobCredentials { get; init; }

        [DataMember]
        public AzureBlobSource AzureBlobSource { get; init; }
    }


    /// <summary>
    /// Represents an SMB compatible storage resource.
    /// </summary>
    [DataContract]
    public sealed record SmbStorageImportRequest : StorageImportRequest
    {
        /// <summary>
        /// Same shape as the legacy SMB request, with init-only members and no initializer on the
        /// storage-type marker.
        /// </summary>
        [DataMember]
        public SmbCompatibleStorageType SmbCompatibleStorageType { get; init; }

        [DataMember]
        public SmbCredentials SmbCredentials { get; init; }

        [DataMember]
        public SmbSource SmbSource { get; init; }
    }


    /// <summary>
    /// Represents a Dell Isilon storage resource.
    /// </summary>
    [DataContract]
    public sealed record DellIsilonStorageImportRequest : StorageImportRequest
    {
        /// <summary>
        /// As in the legacy shape, Dell Isilon reuses the SMB credential and source types, here the
        /// unsuffixed SmbCredentials and SmbSource. Only the marker and the property names
        /// distinguish it from SmbStorageImportRequest.
        /// </summary>
        [DataMember]
        public DellIsilonStorageType DellIsilonStorageType { get; init; }

        [DataMember]
        public SmbCredentials DellIsilonCredentials { get; init; }

        [DataMember]
        public SmbSource DellIsilonSource { get; init; }
    }
}
