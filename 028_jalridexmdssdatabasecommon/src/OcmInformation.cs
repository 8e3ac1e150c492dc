/*
 * Plain auditable, tenant-scoped record with no behaviour. It holds connection and enrolment
 * details, a set of configuration hash strings, interval and timing values, and status fields.
 * Only Id and the four status and timing members are required at construction.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

// Written without nullable annotations: its plain string properties are optional columns.
#nullable disable

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class OcmInformation : IAuditable, IMultiTenant
{
    public required string Id { get; set; }
    
    public string ApiKey { get; set; }
    public string ServerApi { get; set; }
    public string RegistrationCode { get; set; }
    public string DeploymentId { get; set; }
    public string CmVersion { get; set; } 

    public string ScanConfigurationHash { get; set; }
    public string StorageConfigurationHash { get; set; }
    public string RetentionConfigurationHash { get; set; }
    public string ExternalLoggerConfigurationHash { get; set; }
    public string UserConfigurationHash { get; set; }
    public string LicenseConfigurationHash { get; set; }
    public string SmtpConfigurationHash { get; set; }
    public string NotificationConfigurationHash { get; set; }
    public string AgentToken { get; set; }
    public string InstanceId { get; set; } 
    /// <summary>
    /// Nullable numeric types, so an unset value stays distinct from zero.
    /// </summary>
    public long? TokenRefreshedAt { get; set; }
    public string ConfHash { get; set; } 
    public string VpackHash { get; set; }
    public int? HeartbeatIntervalSeconds { get; set; }
    public int? FetchConfigIntervalSeconds { get; set; }
    public string GroupId { get; set; }
    
    /// <summary>
    /// Required, so every object initializer must set these four. The long values carry no unit in
    /// this type.
    /// </summary>
    public required EnrollStatus EnrollStatus { get; set; }
    public required long LastServerConnection { get; set; }
    public required long LastConfigurationSync { get; set; }
    public required ConnectionStatus ConnectionStatus { get; set; }
    
    public DateTime? CreatedAt { get; set; } 
    public DateTime? LastUpdated { get; set; }
    
    /// <summary>
    /// init-only: the tenant is fixed at creation. With nullable annotations disabled, leaving it
    /// unset raises no warning.
    /// </summary>
    public string TenantId { get; init; }
}
