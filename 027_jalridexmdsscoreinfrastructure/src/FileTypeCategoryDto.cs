/*
 * Categorizes a file's type; each category has a full name and a short letter code, and some have
 * a third spelling, all sharing one value.
 */
namespace jalridex.mdss.core.infrastructure;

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
    MailMessage,
    /// <summary>
    /// Letter codes equal their full-name members, so Enum.Parse of "E" and of "Executable" both
    /// give 5.
    /// </summary>
    OTHER = Other,
    A = Archive,
    AP = Application,
    D = Document,
    D_ENC = EncryptedDocument,
    E = Executable,
    G = Graphical,
    I = DiskImage,
    M = AudioVideo,
    OPENSSL_ENC = OpenSslEncrypted,
    P = Pdf,
    T = Text,
    Z = MailMessage,

    // The scanning service's names for the same letter codes.
    Encrypted_Document = EncryptedDocument, Encrypted_Archive = Executable, Graphic = Graphical, Intermediate = DiskImage,
    Multimedia = AudioVideo, Openssl_Encrypted = OpenSslEncrypted, Presentation = Pdf, Compressed = MailMessage
}
