/*
 * SMTP server settings for legacy import: host, base URL, port, sender, domain login, socket
 * security, and switches for certificate warnings and for enabling SMTP.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class SmtpLegacy214
{
    [DataMember]
    public string Id { get; set; }

    /// <summary>
    /// Every member except Id is init-only, so it can be set only in an object initializer, while
    /// Id can still be reassigned later.
    /// </summary>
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
