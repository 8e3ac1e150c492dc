/*
 * Defines the data-contract shapes of one import/export settings document, rooted at
 * ImportExportSettingsLegacy312. The root holds one sequence per storage kind, plus core entries,
 * core pools, email notification settings, an activation key, a Version and SMTP settings. Each
 * storage request derives from StorageImportRequestLegacy312, which supplies Id, Name, ClientId
 * and a ScanConfigLegacy312, and adds its own credentials, source and storage-type members.
 * Several storage kinds share one credentials or source class, so editing a shared class changes
 * every contract that uses it. The scan configuration is a tree whose constructors create most
 * nested objects when built in code.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    #region ImportExportVersions
    #region Model

    #region ImportExportSettingsLegacy
    /// <summary>
    /// Root object of the document. It has no constructor or initializers, so every collection and
    /// nested config starts null. A storage kind with no entries is null rather than an empty
    /// sequence unless the producer set it. Readers must check for null before enumerating.
    /// </summary>
    [DataContract]
    public sealed class ImportExportSettingsLegacy312
    {
        [DataMember]
        public IEnumerable<BoxStorageImportRequestLegacy312> BoxStorages { get; set; }
        [DataMember]
        public IEnumerable<AmazonS3StorageImportRequestLegacy312> AmazonS3Storages { get; set; }
        [DataMember]
        public IEnumerable<S3CompatibleStorageImportRequestLegacy312> S3CompatibleStorages { get; set; }
        [DataMember]
        public IEnumerable<OneDriveStorageImportRequestLegacy312> OneDriveStorages { get; set; }
        [DataMember]
        public IEnumerable<AzureBlobStorageImportRequestLegacy312> AzureBlobStorages { get; set; }
        [DataMember]
        public IEnumerable<AzureFilesStorageImportRequestLegacy312> AzureFilesStorages { get; set; }
        [DataMember]
        public IEnumerable<DellIsilonStorageImportRequestLegacy312> DellIsilonStorages { get; set; }
        [DataMember]
        public IEnumerable<SmbStorageImportRequestLegacy312> SmbStorages { get; set; }
        [DataMember]
        public IEnumerable<AlibabaCloudStorageImportRequestLegacy312> AlibabaCloudStorages { get; set; }
        [DataMember]
        public IEnumerable<GoogleCloudStorageImportRequestLegacy312> GoogleCloudStorages { get; set; }
        [DataMember]
        public IEnumerable<MetaDefenderCoreLegacy312> MetaDefenderCores { get; set; }
        [DataMember]
        public IEnumerable<CorePoolLegacy312> CorePools { get; set; }
        [DataMember]
        public EmailNotificationsConfigLegacy312 EmailNotificationsConfig { get; set; }
        /// <summary>
        /// EmitDefaultValue = false leaves ActivationKey out of the serialized output while it is
        /// null. The key therefore appears only when one has been set.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ActivationKey { get; set; }
        /// <summary>
        /// Uses System.Version, so the document carries a structured version value rather than a
        /// plain string.
        /// </summary>
        [DataMember]
        public Version Version { get; set; }
        /// <summary>
        /// Like ActivationKey, Smtp is omitted from the output while null, so a document without
        /// SMTP settings has no Smtp element at all.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public SmtpLegacy312 Smtp { get; set; }
    }
    #endregion

    #region StorageImportRequestLegacy
    /// <summary>
    /// Non-sealed base for every storage request below. It must itself be a data contract, because
    /// the data-contract serializers reject a contract type whose base type is not serializable.
    /// The members declared here are serialized as part of each derived request.
    /// </summary>
    [DataContract]
    public class StorageImportRequestLegacy312
    {
        /// <summary>
        /// Id, Name and ClientId are init-only: after construction they can be set only in an
        /// object initializer, not reassigned later.
        /// </summary>
        [DataMember]
        public string Id { get; init; }
        [DataMember]
        public string Name { get; init; }
        [DataMember]
        public string ClientId { get; init; }
        /// <summary>
        /// The initializer gives a request built in code a full default scan configuration, whose
        /// construction chain runs down to the remediation configs. The
        /// System.Runtime.Serialization data-contract serializers do not run constructors or
        /// initializers when reading. With them, input that lacks ScanConfig leaves this member
        /// null.
        /// </summary>
        [DataMember]
        public ScanConfigLegacy312 ScanConfig { get; init; } = new ScanConfigLegacy312();
    }
    #endregion

    #region StorageCredentialsLegacy
    /// <summary>
    /// Empty abstract base whose only role is to be a data contract, so that the credential classes
    /// deriving from it can be data contracts too. All actual credential members live on the
    /// derived classes.
    /// </summary>
    [DataContract]
    public abstract class StorageCredentialsLegacy312 { }
    #endregion

    #region StorageSourceLegacy
    /// <summary>
    /// Same pattern as StorageCredentialsLegacy312, for the source classes. It declares no members
    /// of its own.
    /// </summary>
    [DataContract]
    public abstract class StorageSourceLegacy312 { }
    #endregion


    #region AzureBlobStorageImportRequestLegacy

    [DataContract]
    public sealed class AzureBlobStorageImportRequestLegacy312 : StorageImportRequestLegacy312
    {
        [DataMember]
        public AzureBlobCredentialsLegacy312 AzureBlobCredentials { get; set; }
        [DataMember]
        public AzureBlobSourceLegacy312 AzureBlobSource { get; set; }
        /// <summary>
        /// Each storage request initializes its storage-type member with a new instance of its
        /// model type, so an instance created in code never starts with it unset. The same pattern
        /// repeats in every request class below.
        /// </summary>
        [DataMember]
        public AzureBlobStorageType AzureBlobStorageType { get; set; } = new AzureBlobStorageType();
    }

    [DataContract]
    public sealed class AzureBlobCredentialsLegacy312 : StorageCredentialsLegacy312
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

    [DataContract]
    public sealed class AzureBlobSourceLegacy312 : StorageSourceLegacy312
    {
        [DataMember]
        public string Container { get; set; }
    }

    #endregion

    #region SmbStorageImportRequestLegacy
    [DataContract]
    public sealed class SmbStorageImportRequestLegacy312 : StorageImportRequestLegacy312
    {
        [DataMember]
        public SmbCredentialsLegacy312 SmbCredentials { get; set; }
        [DataMember]
        public SmbSourceLegacy312 SmbSource { get; set; }
        [DataMember]
        public SmbCompatibleStorageType SmbCompatibleStorageType { get; set; } = new SmbCompatibleStorageType();
    }

    /// <summary>
    /// Reuses SmbCredentialsLegacy312 and SmbSourceLegacy312 rather than defining its own classes.
    /// Only the member names and the storage-type member tell this contract apart from the Smb and
    /// AzureFiles requests.
    /// </summary>
    [DataContract]
    public sealed class DellIsilonStorageImportRequestLegacy312 : StorageImportRequestLegacy312
    {
        [DataMember]
        public SmbCredentialsLegacy312 DellIsilonCredentials { get; set; }
        [DataMember]
        public SmbSourceLegacy312 DellIsilonSource { get; set; }
        [DataMember]
        public DellIsilonStorageType DellIsilonStorageType { get; set; } = new DellIsilonStorageType();
    }

    /// <summary>
    /// A third user of the Smb credential and source classes, alongside
    /// SmbStorageImportRequestLegacy312 and DellIsilonStorageImportRequestLegacy312.
    /// </summary>
    [DataContract]
    public sealed class AzureFilesStorageImportRequestLegacy312 : StorageImportRequestLegacy312
    {
        [DataMember]
        public SmbCredentialsLegacy312 AzureFilesCredentials { get; set; }
        [DataMember]
        public SmbSourceLegacy312 AzureFilesSource { get; set; }
        [DataMember]
        public AzureFilesStorageType AzureFilesStorageType { get; set; } = new AzureFilesStorageType();
    }

    /// <summary>
    /// Shared by the Smb, DellIsilon and AzureFiles requests. Adding, renaming or removing a member
    /// here changes all three serialized contracts at once.
    /// </summary>
    [DataContract]
    public sealed class SmbCredentialsLegacy312 : StorageCredentialsLegacy312
    {
        [DataMember]
        public string User { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public string Server { get; set; }
    }

    [DataContract]
    public sealed class SmbSourceLegacy312 : StorageSourceLegacy312
    {
        [DataMember]
        public string SharePath { get; set; }
    }
    #endregion

    #region OneDriveStorageImportRequestLegacy
    [DataContract]
    public sealed class OneDriveStorageImportRequestLegacy312 : StorageImportRequestLegacy312
    {
        [DataMember]
        public OneDriveCredentialsLegacy312 OneDriveCredentials { get; set; }
        [DataMember]
        public OneDriveSourceLegacy312 OneDriveSource { get; set; }
        [DataMember]
        public OneDriveStorageType OneDriveStorageType { get; set; } = new OneDriveStorageType();
    }

    [DataContract]
    public sealed class OneDriveCredentialsLegacy312 : StorageCredentialsLegacy312
    {
        [DataMember]
        public string TenantId { get; set; }
        [DataMember]
        public string ClientId { get; set; }
        [DataMember]
        public string ClientSecret { get; set; }
    }

    [DataContract]
    public sealed class OneDriveSourceLegacy312 : StorageSourceLegacy312
    {
        [DataMember]
        public string Group { get; set; }
    }
    #endregion

    #region S3CompatibleStorageImportRequestLegacy
    /// <summary>
    /// Shares AmazonSdkCredentialsLegacy312 and AmazonS3SourceLegacy312 with
    /// AmazonS3StorageImportRequestLegacy312. Changes to either class affect both request kinds.
    /// </summary>
    [DataContract]
    public sealed class S3CompatibleStorageImportRequestLegacy312 : StorageImportRequestLegacy312
    {
        [DataMember]
        public AmazonSdkCredentialsLegacy312 S3CompatibleCredentials { get; set; }
        [DataMember]
        public AmazonS3SourceLegacy312 S3CompatibleSource { get; set; }
        [DataMember]
        public S3CompatibleStorageType S3CompatibleStorageType { get; set; } = new S3CompatibleStorageType();
    }

    [DataContract]
    public sealed class AmazonS3StorageImportRequestLegacy312 : StorageImportRequestLegacy312
    {
        [DataMember]
        public AmazonSdkCredentialsLegacy312 AmazonS3Credentials { get; set; }
        [DataMember]
        public AmazonS3SourceLegacy312 AmazonS3Source { get; set; }
        [DataMember]
        public AmazonS3StorageType AmazonS3StorageType { get; set; } = new AmazonS3StorageType();
    }

    /// <summary>
    /// Holds both key-based members and role-related members (UseIamRole, AssumeRoleArn). Nothing
    /// in this class checks which combination is filled in. UseIamRole is a bool and defaults to
    /// false when not supplied.
    /// </summary>
    [DataContract]
    public sealed class AmazonSdkCredentialsLegacy312 : StorageCredentialsLegacy312
    {
        [DataMember]
        public string ServiceUrl { get; set; }
        [DataMember]
        public string AccessKeyId { get; set; }
        [DataMember]
        public string SecretAccessKey { get; set; }
        [DataMember]
        public string RegionEndpoint { get; set; }
        [DataMember]
        public bool UseIamRole { get; set; }
        [DataMember]
        public string AssumeRoleArn { get; set; }
    }

    [DataContract]
    public sealed class AmazonS3SourceLegacy312 : StorageSourceLegacy312
    {
        [DataMember]
        public string BucketName { get; set; }
        [DataMember]
        public string FolderLocation { get; set; }
    }
    #endregion

    #region BoxStorageImportRequestLegacy
    [DataContract]
    public sealed class BoxStorageImportRequestLegacy312 : StorageImportRequestLegacy312
    {
        [DataMember]
        public BoxCredentialsLegacy312 BoxCredentials { get; set; }
        [DataMember]
        public BoxSourceLegacy312 BoxSource { get; set; }
        [DataMember]
        public BoxStorageType BoxStorageType { get; set; } = new BoxStorageType();
    }

    /// <summary>
    /// Carries client credentials alongside JWT key material as plain strings. No member here is
    /// derived from another, and each is serialized exactly as stored.
    /// </summary>
    [DataContract]
    public sealed class BoxCredentialsLegacy312 : StorageCredentialsLegacy312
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

    [DataContract]
    public sealed class BoxSourceLegacy312 : StorageSourceLegacy312
    {
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string UserId { get; set; }
        [DataMember]
        public string FolderPath { get; set; }
    }
    #endregion

    #region AlibabaCloudStorageImportRequestLegacy
    [DataContract]
    public sealed class AlibabaCloudStorageImportRequestLegacy312 : StorageImportRequestLegacy312
    {
        [DataMember]
        public AlibabaCloudCredentialsLegacy312 AlibabaCloudCredentials { get; set; }
        [DataMember]
        public AlibabaCloudSourceLegacy312 AlibabaCloudSource { get; set; }
        [DataMember]
        public AlibabaCloudStorageType AlibabaCloudStorageType { get; set; } = new AlibabaCloudStorageType();
    }

    [DataContract]
    public sealed class AlibabaCloudCredentialsLegacy312 : StorageCredentialsLegacy312
    {
        [DataMember]
        public string Endpoint { get; set; }
        [DataMember]
        public string AccessKeyId { get; set; }
        [DataMember]
        public string AccessKeySecret { get; set; }
    }

    [DataContract]
    public sealed class AlibabaCloudSourceLegacy312 : StorageSourceLegacy312
    {
        [DataMember]
        public string BucketName { get; set; }
        [DataMember]
        public string FolderLocation { get; set; }
    }
    #endregion

    #region GoogleCloudStorageImportRequestLegacy
    [DataContract]
    public sealed class GoogleCloudStorageImportRequestLegacy312 : StorageImportRequestLegacy312
    {
        [DataMember]
        public GoogleCloudCredentialsLegacy312 GoogleCloudCredentials { get; set; }
        [DataMember]
        public GoogleCloudSourceLegacy312 GoogleCloudSource { get; set; }
        [DataMember]
        public GoogleCloudStorageType GoogleCloudStorageType { get; set; } = new GoogleCloudStorageType();
    }

    /// <summary>
    /// The whole credential is one string member, Json. Its content is not parsed or checked by
    /// this type.
    /// </summary>
    [DataContract]
    public sealed class GoogleCloudCredentialsLegacy312 : StorageCredentialsLegacy312
    {
        [DataMember]
        public string Json { get; set; }
    }

    [DataContract]
    public sealed class GoogleCloudSourceLegacy312 : StorageSourceLegacy312
    {
        [DataMember]
        public string BucketName { get; set; }
        [DataMember]
        public string FolderLocation { get; set; }
    }
    #endregion

    #region ScanConfigLegacy
    /// <summary>
    /// Scan configuration attached to every storage request. CorePoolId is a plain string, and no
    /// code in these types checks it against the Id of any CorePoolLegacy312.
    /// </summary>
    [DataContract]
    public sealed class ScanConfigLegacy312
    {
        [DataMember]
        public RealTimeScanConfigLegacy312 RealTimeScanConfig { get; set; }
        [DataMember]
        public IList<ScanSchedule> ScanSchedules { get; set; }
        [DataMember]
        public PostActionsScanConfigLegacy312 PostActionsScanConfig { get; set; }
        [DataMember]
        public string CorePoolId { get; set; }

        /// <summary>
        /// Builds the default tree. new ScanConfigLegacy312() creates a RealTimeScanConfigLegacy312
        /// with IsEnabled false and a PostActionsScanConfigLegacy312, whose constructor in turn
        /// creates its three children. It also creates an empty schedule list. CorePoolId is left
        /// null.
        /// </summary>
        public ScanConfigLegacy312()
        {
            RealTimeScanConfig = new RealTimeScanConfigLegacy312();
            PostActionsScanConfig = new PostActionsScanConfigLegacy312();
            
            // A concrete List behind the IList property lets callers add schedules to a freshly
            // built config without allocating one first.
            ScanSchedules = new List<ScanSchedule>();
        }
    }

    #region RealTimeScanConfigLegacy
    [DataContract]
    public sealed class RealTimeScanConfigLegacy312
    {
        [DataMember]
        public bool IsEnabled { get; set; }
        /// <summary>
        /// StartDate has no initializer, so a config built in code carries DateTime.MinValue until
        /// a caller sets it.
        /// </summary>
        [DataMember]
        public DateTime StartDate { get; set; }
        [DataMember]
        public RealTimeHandlingType HandlingType { get; set; }
    }
    #endregion

    #region PostActionsScanConfigLegacy
    [DataContract]
    public sealed class PostActionsScanConfigLegacy312
    {
        [DataMember]
        public FileTaggingConfig FileTaggingConfig { get; set; }
        [DataMember]
        public DeepCdrConfig DeepCdrConfig { get; set; }
        [DataMember]
        public MoveDeleteRemediationConfigLegacy312 MoveDeleteRemediationConfig { get; set; }

        /// <summary>
        /// Creates FileTaggingConfig and DeepCdrConfig with their parameterless constructors.
        /// MoveDeleteRemediationConfigLegacy312's constructor then fills in its own remediation
        /// branches.
        /// </summary>
        public PostActionsScanConfigLegacy312()
        {
            FileTaggingConfig = new FileTaggingConfig();
            DeepCdrConfig = new DeepCdrConfig();
            MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy312();
        }
    }

    #region MoveDeleteRemediationConfigLegacy
    [DataContract]
    public sealed class MoveDeleteRemediationConfigLegacy312
    {

        [DataMember]
        public BlockedFileRemediationConfigLegacy312 BlockedFileRemediationConfig { get; set; }
        [DataMember]
        public SanitizedFileRemediationConfigLegacy312 SanitizedFileRemediationConfig { get; set; }
        [DataMember]
        public AllowedFileRemediationConfigLegacy312 AllowedFileRemediationConfig { get; set; }
        /// <summary>
        /// Init-only, unlike its siblings: once the object exists it can be replaced only through
        /// an object initializer. The constructor's assignment is allowed because constructors may
        /// set init properties.
        /// </summary>
        [DataMember]
        public ConfigurableBlockingStrategyLegacy312 ConfigurableBlockingStrategy { get; init; }
        /// <summary>
        /// Not assigned by the constructor, so it keeps the default value of FileBlockingStrategy
        /// until set.
        /// </summary>
        [DataMember]
        public FileBlockingStrategy BlockingStrategy { get; set; }

        /// <summary>
        /// Creates all three remediation configs and the blocking strategy. A config built in code
        /// therefore has four non-null children, each with IsEnabled false and every boolean flag
        /// false.
        /// </summary>
        public MoveDeleteRemediationConfigLegacy312()
        {
            AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy312();
            SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy312();
            BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy312();
            ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy312();
        }
    }

    #region RemediationConfigLegacy

    /// <summary>
    /// Shared base of the allowed, sanitized and blocked remediation configs. It has no
    /// constructor, so MoveRemediationStorageConfig stays null until a caller assigns one; code
    /// reading a move target must handle null.
    /// </summary>
    [DataContract]
    public class RemediationConfigLegacy312
    {
        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public MoveRemediationStorageConfigLegacy312 MoveRemediationStorageConfig { get; set; }
    }

    [DataContract]
    public sealed class MoveRemediationStorageConfigLegacy312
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

    /// <summary>
    /// The only remediation config that adds a member, the handling type for blocked files. The
    /// allowed and sanitized variants serialize just the two inherited members.
    /// </summary>
    [DataContract]
    public sealed class BlockedFileRemediationConfigLegacy312 : RemediationConfigLegacy312
    {
        [DataMember]
        public MoveDeleteRemediationHandlingType BlockedFileHandlingType { get; set; }
    }

    [DataContract]
    public sealed class AllowedFileRemediationConfigLegacy312 : RemediationConfigLegacy312
    {
    }

    [DataContract]
    public sealed class SanitizedFileRemediationConfigLegacy312 : RemediationConfigLegacy312
    {
    }

    /// <summary>
    /// Two independent flags, both false by default. Nothing here enforces any relation between
    /// them.
    /// </summary>
    [DataContract]
    public sealed class ConfigurableBlockingStrategyLegacy312
    {
        [DataMember]
        public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }
        [DataMember]
        public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
    }

    #endregion

    #endregion
    #endregion
    #endregion

    #region MetaDefenderCoreLegacy
    /// <summary>
    /// Id, CorePoolId, Url and Ip have setters and can change after construction. ApiKey, Timeout,
    /// UserAgent and WorkflowRule are init-only. CorePoolId is a plain string with no check against
    /// the CorePools entries.
    /// </summary>
    [DataContract]
    public sealed class MetaDefenderCoreLegacy312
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
        /// <summary>
        /// An instance built in code without a value carries TimeSpan.Zero here.
        /// </summary>
        [DataMember]
        public TimeSpan Timeout { get; init; }
        [DataMember]
        public string UserAgent { get; init; }
        [DataMember]
        public string WorkflowRule { get; init; }
    }
    #endregion

    #region CorePoolLegacy
    [DataContract]
    public sealed class CorePoolLegacy312
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Name { get; set; }
    }
    #endregion

    #region EmailNotificationsConfigLegacy
    /// <summary>
    /// No constructor, so the three notification configs are null until set; a document may omit
    /// any of them.
    /// </summary>
    [DataContract]
    public sealed class EmailNotificationsConfigLegacy312
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public GeneratedReportNotificationsConfigLegacy312 GeneratedReportNotificationsConfig { get; set; }
        [DataMember]
        public UserRequestNotificationsConfigLegacy312 UserRequestNotificationsConfig { get; set; }
        [DataMember]
        public BlockedFileNotificationsConfigLegacy312 BlockedFileNotificationsConfig { get; set; }
    }

    #region NotificationsConfigLegacy

    /// <summary>
    /// Abstract base supplying IsEnabled to each notification config.
    /// UserRequestNotificationsConfigLegacy312 adds nothing to it, while the report and
    /// blocked-file configs each add an init-only RecipientsType of their own enum-like model type.
    /// </summary>
    [DataContract]
    public abstract class NotificationsConfigBaseLegacy312
    {
        [DataMember]
        public bool IsEnabled { get; set; }
    }

    [DataContract]
    public sealed class GeneratedReportNotificationsConfigLegacy312 : NotificationsConfigBaseLegacy312
    {
        [DataMember]
        public GeneratedReportNotificationsRecipientsType RecipientsType { get; init; }
    }

    [DataContract]
    public sealed class UserRequestNotificationsConfigLegacy312 : NotificationsConfigBaseLegacy312
    {
    }

    [DataContract]
    public sealed class BlockedFileNotificationsConfigLegacy312 : NotificationsConfigBaseLegacy312
    {
        [DataMember]
        public BlockedFileNotificationsRecipientsType RecipientsType { get; init; }
    }
    #endregion
    #endregion

    #region SmtpLegacy
    /// <summary>
    /// Id has a setter while every other member is init-only, so after construction only Id can
    /// change. Port is an int and is 0 when not supplied. The booleans default to false.
    /// </summary>
    [DataContract]
    public sealed class SmtpLegacy312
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
    #endregion
    #endregion
    #endregion
}
