namespace jalridex.mdss.database.common;

/// <summary>
/// Final sandbox verdict of a scan result, stored as smallint. Malicious, LikelyMalicious and
/// Suspicious (1–3) count as blocked by the sandbox in the daily statistics.
/// </summary>
public enum SandboxVerdict
{
    Benign,
    Malicious,
    LikelyMalicious,
    Suspicious,
    Innocent,
    Unknown,
    SandboxError
}

/// <summary>
/// File category stored as smallint; the daily statistics query counts by these numbers.
/// </summary>
public enum FileTypeCategory
{
    Other,
    Archives,
    Application,
    Documents,
    DocumentsEncrypted,
    Executables,
    Graphical,
    DiskImage,
    AudioVideo,
    OpenSSlEncrypted,
    Pdf,
    Text,
    Mail
}

public enum ReEncryptionSagaStatus
{
    InProgress,
    Completed,
    Failed
}

public enum CertificateType
{
    SslCertificate
}

/// <summary>
/// Callers use both spellings of the enrolled state; they are one value.
/// </summary>
public enum EnrollStatus
{
    Unenrolled,
    Enrolled,
    ENROLLED = Enrolled
}

/// <summary>
/// OCM_CONNECTED (set on enrollment) and Connected (set by the report and heartbeat jobs) are one value.
/// </summary>
public enum ConnectionStatus
{
    Disconnected,
    Connected,
    InvalidToken,
    OCM_CONNECTED = Connected
}
