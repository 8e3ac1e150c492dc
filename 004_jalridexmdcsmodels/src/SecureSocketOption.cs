namespace jalridex.mdcs.models;

/// <summary>
/// None is 0, the default, so an unassigned setting selects no encryption. Auto and
/// StartTlsWhenAvailable may also end up unencrypted; only SslOnConnect and StartTls always encrypt
/// or fail.
/// </summary>
public enum SecureSocketOption
{
    /// <summary>
    /// No SSL or TLS encryption should be used.
    /// </summary>
    None,

    /// <summary>
    /// Allow the <see cref="MailKit.Security.SecureSocketOptions"/> to be automatically
    /// detected. In this mode, the <see cref="MailKit.Net.Smtp.SmtpClient"/> will prefer
    /// using <see cref="StartTlsWhenAvailable"/> if the SMTP server supports the STARTTLS
    /// extension, otherwise it will use <see cref="None"/>.
    /// </summary>
    Auto,

    /// <summary>
    /// The connection should use SSL or TLS encryption immediately.
    /// </summary>
    SslOnConnect,

    /// <summary>
    /// Elevates the connection to use TLS encryption immediately after reading the greeting
    /// and capabilities of the server. If the server does not support the STARTTLS
    /// extension, then the connection will fail and a <see cref="System.NotSupportedException"/>
    /// will be thrown.
    /// </summary>
    StartTls,

    /// <summary>
    /// Elevates the connection to use TLS encryption immediately after reading the greeting
    /// and capabilities of the server, but only if the server supports the STARTTLS extension.
    /// </summary>
    StartTlsWhenAvailable
}
