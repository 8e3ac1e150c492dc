/*
 * Declares the serializable shapes of an import configuration in its Legacy300 form. Each storage
 * kind has an import request that pairs a credentials object, a source object and a storage-type
 * object. Further classes describe scan, remediation, scanning-core, notification and SMTP
 * settings. Every class carries [DataContract] and marks its stored properties with [DataMember],
 * so a serializer that honors those attributes reads and writes only the marked members. The
 * classes hold no logic. Some nested settings are created in constructors or property
 * initializers, so a newly built object has no null in those slots. The storage classes extend
 * base types that hold the members all requests, credentials and sources share.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

/// <summary>
/// Holds credentials for Azure Blob storage: a tenant, a client id and a secret, plus
/// StorageAccount to name the account. The matching source type adds only the container.
/// </summary>
[DataContract]
public sealed class AzureBlobCredentialsLegacy300 : StorageCredentialsLegacy300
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
public sealed class AzureBlobSourceLegacy300 : StorageSourceLegacy300
{
    [DataMember]
    public string Container { get; set; }
}

/// <summary>
/// The SMB-based request kinds reuse SmbCredentialsLegacy300 and SmbSourceLegacy300. They differ
/// from each other only in property names and in the storage-type class they carry.
/// </summary>
[DataContract]
public sealed class SmbStorageImportRequestLegacy300 : StorageImportRequestLegacy300
{
    [DataMember]
    public SmbCredentialsLegacy300 SmbCredentials { get; set; }
    
    [DataMember]
    public SmbSourceLegacy300 SmbSource { get; set; }
    
    /// <summary>
    /// The property initializer creates the storage type, so it is non-null on a newly constructed
    /// request unless something assigns over it later.
    /// </summary>
    [DataMember]
    public SmbCompatibleStorageType SmbCompatibleStorageType { get; set; } = new();
}

/// <summary>
/// Has the same shape as the SMB request. Its connection data lives in the SMB credential and
/// source types, not in types of its own.
/// </summary>
[DataContract]
public sealed class DellIsilonStorageImportRequestLegacy300 : StorageImportRequestLegacy300
{
    [DataMember]
    public SmbCredentialsLegacy300 DellIsilonCredentials { get; set; }
    
    [DataMember]
    public SmbSourceLegacy300 DellIsilonSource { get; set; }
    
    [DataMember]
    public DellIsilonStorageType DellIsilonStorageType { get; set; } = new();
}

/// <summary>
/// In this form, Azure Files is reached through an SMB user, password, server and share path rather
/// than through account-key fields.
/// </summary>
[DataContract]
public sealed class AzureFilesStorageImportRequestLegacy300 : StorageImportRequestLegacy300
{
    [DataMember]
    public SmbCredentialsLegacy300 AzureFilesCredentials { get; set; }
    
    [DataMember]
    public SmbSourceLegacy300 AzureFilesSource { get; set; }
    
    [DataMember]
    public AzureFilesStorageType AzureFilesStorageType { get; set; } = new();
}

[DataContract]
public sealed class SmbCredentialsLegacy300 : StorageCredentialsLegacy300
{
    [DataMember]
    public string User { get; set; }
    
    [DataMember]
    public string Password { get; set; }
    
    [DataMember]
    public string Server { get; set; }
}

[DataContract]
public sealed class SmbSourceLegacy300 : StorageSourceLegacy300
{
    [DataMember]
    public string SharePath { get; set; }
}

/// <summary>
/// Describes OneDrive access through an application identity in the credentials and a Group in the
/// source. There is no user-login field in this form.
/// </summary>
[DataContract]
public sealed class OneDriveStorageImportRequestLegacy300 : StorageImportRequestLegacy300
{   
    [DataMember]
    public OneDriveCredentialsLegacy300 OneDriveCredentials { get; set; }
    [DataMember]
    public OneDriveSourceLegacy300 OneDriveSource { get; set; }
    [DataMember]
    public OneDriveStorageType OneDriveStorageType { get; set; } = new();
}

[DataContract]
public sealed class OneDriveCredentialsLegacy300 : StorageCredentialsLegacy300
{
    [DataMember]
    public string TenantId { get; set; }
    [DataMember]
    public string ClientId { get; set; }
    [DataMember]
    public string ClientSecret { get; set; }
}

[DataContract]
public sealed class OneDriveSourceLegacy300 : StorageSourceLegacy300
{
    [DataMember]
    public string Group { get; set; }
}

/// <summary>
/// S3-compatible and Amazon S3 requests share one credentials type and one source type. Only the
/// storage-type class tells them apart.
/// </summary>
[DataContract]
public sealed class S3CompatibleStorageImportRequestLegacy300 : StorageImportRequestLegacy300
{
    [DataMember]
    public AmazonSdkCredentialsLegacy300 S3CompatibleCredentials { get; set; }
    
    [DataMember]
    public AmazonS3SourceLegacy300 S3CompatibleSource { get; set; }
    
    [DataMember]
    public S3CompatibleStorageType S3CompatibleStorageType { get; set; } = new();
}

[DataContract]
public sealed class AmazonS3StorageImportRequestLegacy300 : StorageImportRequestLegacy300
{   
    [DataMember]
    public AmazonSdkCredentialsLegacy300 AmazonS3Credentials { get; set; }
    [DataMember]
    public AmazonS3SourceLegacy300 AmazonS3Source { get; set; }
    
    [DataMember]
    public AmazonS3StorageType AmazonS3StorageType { get; set; } = new();
}

/// <summary>
/// Holds both static keys (AccessKeyId, SecretAccessKey) and role-based fields (UseIamRole,
/// AssumeRoleArn). Nothing in the class requires that only one of these sets is filled.
/// </summary>
[DataContract]
public sealed class AmazonSdkCredentialsLegacy300 : StorageCredentialsLegacy300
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

/// <summary>
/// Holds a BucketName and FolderLocation pair. The Alibaba Cloud and Google Cloud sources repeat
/// this pair under the same names.
/// </summary>
[DataContract]
public sealed class AmazonS3SourceLegacy300 : StorageSourceLegacy300
{
    [DataMember]
    public string BucketName { get; set; }
    
    [DataMember]
    public string FolderLocation { get; set; }
}

[DataContract]
public sealed class BoxStorageImportRequestLegacy300 : StorageImportRequestLegacy300
{   
    [DataMember]
    public BoxCredentialsLegacy300 BoxCredentials { get; set; }
    [DataMember]
    public BoxSourceLegacy300 BoxSource { get; set; }
    [DataMember]
    public BoxStorageType BoxStorageType { get; set; } = new();
}

/// <summary>
/// Keeps the client pair, the enterprise id and the key material (private key, its password and
/// public key id) as plain strings. Nothing here parses or checks the key.
/// </summary>
[DataContract]
public sealed class BoxCredentialsLegacy300 : StorageCredentialsLegacy300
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
/// Names the user both by UserName and by UserId, next to the folder path. The class does not
/// require the two to refer to the same user.
/// </summary>
[DataContract]
public sealed class BoxSourceLegacy300 : StorageSourceLegacy300
{
    [DataMember]
    public string UserName { get; set; }
    [DataMember]
    public string UserId { get; set; }
    [DataMember]
    public string FolderPath { get; set; }
}

[DataContract]
public sealed class AlibabaCloudStorageImportRequestLegacy300 : StorageImportRequestLegacy300
{
    [DataMember]
    public AlibabaCloudCredentialsLegacy300 AlibabaCloudCredentials { get; set; }
    [DataMember]
    public AlibabaCloudSourceLegacy300 AlibabaCloudSource { get; set; }
    [DataMember]
    public AlibabaCloudStorageType AlibabaCloudStorageType { get; set; } = new();
}

/// <summary>
/// Holds only an endpoint and a static access key pair. This form has no role-based option.
/// </summary>
[DataContract]
public sealed class AlibabaCloudCredentialsLegacy300 : StorageCredentialsLegacy300
{
    [DataMember]
    public string Endpoint { get; set; }
    [DataMember]
    public string AccessKeyId { get; set; }
    [DataMember]
    public string AccessKeySecret { get; set; }
}

[DataContract]
public sealed class AlibabaCloudSourceLegacy300 : StorageSourceLegacy300
{
    [DataMember]
    public string BucketName { get; set; }
    
    [DataMember]
    public string FolderLocation { get; set; }
}

[DataContract]
public sealed class GoogleCloudStorageImportRequestLegacy300 : StorageImportRequestLegacy300
{   
    [DataMember]
    public GoogleCloudCredentialsLegacy300 GoogleCloudCredentials { get; set; }
    
    [DataMember]
    public GoogleCloudSourceLegacy300 GoogleCloudSource { get; set; }
    
    [DataMember]
    public GoogleCloudStorageType GoogleCloudStorageType { get; set; } = new();
}

/// <summary>
/// Keeps the whole service credential as one JSON string in Json. It is not parsed here.
/// </summary>
[DataContract]
public sealed class GoogleCloudCredentialsLegacy300 : StorageCredentialsLegacy300
{   
    [DataMember]
    public string Json { get; set; }
}

[DataContract]
public sealed class GoogleCloudSourceLegacy300  : StorageSourceLegacy300
{
    [DataMember]
    public string BucketName { get; set; }
    
    [DataMember]
    public string FolderLocation { get; set; }
}

/// <summary>
/// The constructor creates the real-time config, the post-action config and the schedule list, so a
/// ScanConfigLegacy300 built with new can be read without null checks. The public setters still
/// allow replacing any of them later.
/// </summary>
[DataContract]
public sealed class ScanConfigLegacy300
{
    public ScanConfigLegacy300()
    {
        RealTimeScanConfig = new RealTimeScanConfigLegacy300();
        PostActionsScanConfig = new PostActionsScanConfigLegacy300();
        // Starts as an empty list rather than null, so schedules can be added right after
        // construction.
        ScanSchedules= new List<ScanSchedule>();
    }

    [DataMember]
    public RealTimeScanConfigLegacy300 RealTimeScanConfig { get; set; }

    [DataMember]
    public IList<ScanSchedule> ScanSchedules { get; set; }
    
    [DataMember]
    public PostActionsScanConfigLegacy300 PostActionsScanConfig { get; set; }

    /// <summary>
    /// Held as a plain string id. Nothing here checks that a pool with this id exists.
    /// </summary>
    [DataMember]
    public string CorePoolId { get; set; }
}

/// <summary>
/// IsEnabled, StartDate and HandlingType are independent members. Nothing in the class ties
/// StartDate or HandlingType to whether real-time scanning is enabled.
/// </summary>
[DataContract]
public sealed class RealTimeScanConfigLegacy300
{
    [DataMember]
    public bool IsEnabled { get; set; }
    
    [DataMember]
    public DateTime StartDate { get; set; }
    
    [DataMember]
    public RealTimeHandlingType HandlingType { get; set; }
}   

[DataContract]
public sealed class PostActionsScanConfigLegacy300
{
    /// <summary>
    /// Creates all three post-action configs up front, so none is null on a new instance. Tagging
    /// and deep CDR use their shared types as they are; only remediation uses a Legacy300 type.
    /// </summary>
    public PostActionsScanConfigLegacy300()
    {
        FileTaggingConfig = new FileTaggingConfig();
        DeepCdrConfig = new DeepCdrConfig();
        MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy300();
    }

    [DataMember]
    public FileTaggingConfig FileTaggingConfig { get; set; }
    
    [DataMember]
    public DeepCdrConfig DeepCdrConfig { get; set; }
    
    [DataMember]
    public MoveDeleteRemediationConfigLegacy300 MoveDeleteRemediationConfig { get; set; }
}

/// <summary>
/// Groups one remediation config for each file outcome (allowed, sanitized, blocked) together with
/// the blocking strategy settings.
/// </summary>
[DataContract]
public sealed class MoveDeleteRemediationConfigLegacy300
{
    /// <summary>
    /// Fills every nested member except the enum BlockingStrategy, which keeps its default value.
    /// </summary>
    public MoveDeleteRemediationConfigLegacy300()
    {
        AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy300();
        SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy300();
        BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy300();
        ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy300();
    }

    [DataMember]
    public BlockedFileRemediationConfigLegacy300 BlockedFileRemediationConfig { get; set; }

    [DataMember]
    public SanitizedFileRemediationConfigLegacy300 SanitizedFileRemediationConfig { get; set; }
    
    [DataMember]
    public AllowedFileRemediationConfigLegacy300 AllowedFileRemediationConfig { get; set; }
    
    /// <summary>
    /// The property is init-only. Once construction is done, ordinary code cannot replace the
    /// strategy object, but the flags inside it can still change.
    /// </summary>
    [DataMember]
    public ConfigurableBlockingStrategyLegacy300 ConfigurableBlockingStrategy { get; init; }
    
    /// <summary>
    /// No code in this class links this enum value to the flags in ConfigurableBlockingStrategy.
    /// </summary>
    [DataMember]
    public FileBlockingStrategy BlockingStrategy { get; set; }
}

/// <summary>
/// Non-sealed base for the three per-outcome remediation configs. It supplies an on/off switch and
/// a move target. The move target is not created by default, so it stays null until it is assigned.
/// </summary>
[DataContract]
public class RemediationConfigLegacy300
{
    [DataMember]
    public bool IsEnabled { get; set; }
    [DataMember]
    public MoveRemediationStorageConfigLegacy300 MoveRemediationStorageConfig { get; set; }
}

/// <summary>
/// Describes where moved files go: a storage id, a user id and a location id, plus a flag for
/// keeping the folder structure.
/// </summary>
[DataContract]
public sealed class MoveRemediationStorageConfigLegacy300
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
/// Only the blocked-file config adds a handling type. The allowed and sanitized variants declare no
/// members of their own and exist only as separate types.
/// </summary>
[DataContract]
public sealed class BlockedFileRemediationConfigLegacy300 : RemediationConfigLegacy300
{
    [DataMember]
    public MoveDeleteRemediationHandlingType BlockedFileHandlingType { get; set; }
}

[DataContract]
public sealed class AllowedFileRemediationConfigLegacy300: RemediationConfigLegacy300
{
}
[DataContract]
public sealed class SanitizedFileRemediationConfigLegacy300: RemediationConfigLegacy300
{
}

/// <summary>
/// Holds two independent flags, both false on a new instance.
/// </summary>
[DataContract]
public sealed class ConfigurableBlockingStrategyLegacy300
{
    [DataMember]
    public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }
    [DataMember]
    public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
}

/// <summary>
/// Connection settings for one scanning core: id, pool id, address (Url and Ip), API key, timeout,
/// user agent and workflow rule. The last four are init-only, so they are fixed once the object is
/// initialized.
/// </summary>
[DataContract]
public sealed class MetaDefenderCoreLegacy300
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
    /// A TimeSpan with no custom converter here, so its stored format is whatever the chosen
    /// serializer uses by default.
    /// </summary>
    [DataMember]
    public TimeSpan Timeout { get; init; }
    [DataMember]
    public string UserAgent { get; init; }
    [DataMember]
    public string WorkflowRule { get; init; }
}


[DataContract]
public sealed class CorePoolLegacy300
{
    [DataMember]
    public string Id { get; set; }
    [DataMember]
    public string Name { get; set; }
}

/// <summary>
/// Nothing initializes the three notification configs, so any of them may be null until it is
/// assigned.
/// </summary>
[DataContract]
public sealed class EmailNotificationsConfigLegacy300
{
    [DataMember]
    public string Id { get; set; }
    [DataMember]
    public GeneratedReportNotificationsConfigLegacy300 GeneratedReportNotificationsConfig { get; set; }
    [DataMember]
    public UserRequestNotificationsConfigLegacy300 UserRequestNotificationsConfig { get; set; }
    [DataMember]
    public BlockedFileNotificationsConfigLegacy300 BlockedFileNotificationsConfig { get; set; }
}

/// <summary>
/// Abstract base that gives each notification config its IsEnabled switch. The report and
/// blocked-file configs add a recipients type; the user-request config adds nothing.
/// </summary>
[DataContract]
public abstract class NotificationsConfigBaseLegacy300
{
    [DataMember]
    public bool IsEnabled { get; set; }
}

[DataContract]
public sealed class GeneratedReportNotificationsConfigLegacy300 : NotificationsConfigBaseLegacy300
{
    [DataMember]
    public GeneratedReportNotificationsRecipientsType RecipientsType { get; init; }
}

[DataContract]
public sealed class UserRequestNotificationsConfigLegacy300: NotificationsConfigBaseLegacy300
{
}

[DataContract]
public sealed class BlockedFileNotificationsConfigLegacy300: NotificationsConfigBaseLegacy300
{
    [DataMember]
    public BlockedFileNotificationsRecipientsType RecipientsType { get; init; }
}

/// <summary>
/// Every member except Id is init-only, so an SmtpLegacy300 is filled once when it is created. Only
/// Id can be changed afterwards.
/// </summary>
[DataContract]
public sealed class SmtpLegacy300
{
    [DataMember]
    public string Id { get; set; }
    [DataMember]
    public string Host { get; init; }
    [DataMember]
    public string BaseUrl { get; init; }
    /// <summary>
    /// A plain int with no range check. It holds 0 on a new instance until it is initialized.
    /// </summary>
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
