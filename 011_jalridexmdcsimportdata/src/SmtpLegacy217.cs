/*
 * Data contract for one SMTP server's connection and sender settings. The Id is settable, but
 * every other member is init-only and fixed once the object is initialized.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class SmtpLegacy217
{
    [DataMember] public string Id { get; set; }
    [DataMember] public string Host { get; init; }
    [DataMember] public string BaseUrl { get; init; }
    /// <summary>
    /// A plain int with no range check here; a missing member leaves it 0.
    /// </summary>
    [DataMember] public int Port { get; init; }
    [DataMember] public string SenderAddress { get; init; }
    [DataMember] public string SenderName { get; init; }
    [DataMember] public string Domain { get; init; }
    [DataMember] public string Username { get; init; }
    [DataMember] public string Password { get; init; }
    [DataMember] public SecureSocketOption SecureSocketOption { get; init; }
    [DataMember] public bool IgnoreCertWarnings { get; init; }
    [DataMember] public bool IsSmtpEnabled { get; init; }
}
