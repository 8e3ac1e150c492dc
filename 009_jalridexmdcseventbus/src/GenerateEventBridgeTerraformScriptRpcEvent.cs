/*
 * Bundles storage connection settings, credentials and flags into one event-bus message, and all
 * eleven properties are DataMember-marked, so each one travels in its serialized form.
 */
using jalridex.mdcs.file.operations;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class GenerateEventBridgeTerraformScriptRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// The access and secret keys are DataMember-marked like the rest, so they are written into
    /// every serialized copy of this message.
    /// </summary>
    [DataMember]
    public string AccessKey { get; set; }

    [DataMember]
    public string SecretKey { get; set; }

    [DataMember]
    public string BucketName { get; set; }

    [DataMember]
    public string ApiEndpoint { get; set; }

    [DataMember]
    public string ApiValue { get; set; }

    [DataMember]
    public string Region { get; set; }

    [DataMember]
    public string StorageId { get; set; }

    [DataMember]
    public string Prefix { get; set; }

    /// <summary>
    /// If incoming data omits these flags, they keep the bool default of false.
    /// </summary>
    [DataMember]
    public bool IsEnabled { get; set; }

    [DataMember]
    public bool UseIamRole { get; set; }

    [DataMember]
    public string AssumeRoleArn { get; set; }
}
