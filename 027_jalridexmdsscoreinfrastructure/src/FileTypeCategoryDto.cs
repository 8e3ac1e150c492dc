namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Other is 0, so an unset category reads as Other.
/// </summary>
public enum FileTypeCategoryDto
{
    Other,
    Archive,
    Application,
    Document,
    EncryptedDocument,
    Executable,
    Graphical,
    DiskImage,
    AudioVideo,
    OpenSslEncrypted,
    Pdf,
    Text,
    MailMessage
}
