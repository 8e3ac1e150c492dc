/*
 * Defines the public add-or-update request for a MetaDefender Core server, validated by data
 * annotations, and two static converters that copy its seven fields into the internal create and
 * test commands. The update pipeline sends those commands through MediatR.
 * AddMetaDefenderCoreCommandRequest adds no members of its own; it only gives the add case a
 * distinct request type.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using MediatR;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Post model
/// </summary>
public sealed class AddMetaDefenderCoreCommandRequest : AddOrUpdateMetaDefenderCoreCommandRequestBase
{
}

/// <summary>
/// As a MediatR request, this base is answered with AddOrUpdateMetaDefenderCoreCommandResponse, and
/// only properties marked DataMember take part in data-contract serialization. The Url pattern
/// rejects a value that, taken whole, is a 127-prefixed dotted address or a bracketed IPv6 loopback
/// such as [::1]. Either form may have an optional http or https scheme and an optional port up to
/// 65535.
/// </summary>
[DataContract]
public class AddOrUpdateMetaDefenderCoreCommandRequestBase : IRequest<AddOrUpdateMetaDefenderCoreCommandResponse>
{
    /// <summary>
    /// Id carries no validation attributes; the update pipeline uses it to look up the stored core
    /// and stamps it onto the rebuilt one.
    /// </summary>
    [DataMember] public string Id { get; set; }

    /// <summary>
    ///     The URL of MetaDefender Core
    /// </summary>
    /// <example>https://192.168.178.1/</example>
    [Required(ErrorMessage = "Url can not be null")]
    [Url(ErrorMessage = "Please provide a valid url")]
    [RegularExpression(
        "^((?!(^((https?):\\/\\/)?127(?:\\.[0-9]+){0,2}\\.[0-9]+(:([0-9]{1,4}|[1-5][0-9]{4}|6[0-4][0-9]{3}|65[0-4][0-9]{2}|655[0-2][0-9]|6553[0-5])?)?$)|(^((https?):\\/\\/)?\\[(?:0*\\:)*?:?0*1\\](:([0-9]{1,4}|[1-5][0-9]{4}|6[0-4][0-9]{3}|65[0-4][0-9]{2}|655[0-2][0-9]|6553[0-5])?)?$)).)*$",
        ErrorMessage = "Please use the hostname or IP address of the MetaDefender Core server instead")]
    [DataMember]
    public string Url { get; set; }

    /// <summary>
    ///     MetaDefender Core ApiKey
    /// </summary>
    /// <example>FEDB3223DF9BER1321DSAF1234FEFCC</example>
    [DataMember]
    public string ApiKey { get; set; }

    /// <summary>
    ///     Timeout in seconds
    /// </summary>
    /// <example>120</example>
    [DataMember]
    [DataType(DataType.Time, ErrorMessage = "Please provide a valid timeout")]
    public TimeSpan? Timeout { get; set; }

    /// <summary>
    ///     The useragent header used to connect to MetaDefender Core
    /// </summary>
    /// <example>User-Agent: MetadefenderCloud/1.0</example>
    [DataMember]
    public string UserAgent { get; set; }

    /// <summary>
    ///     The name of workflow rule
    /// </summary>
    /// <example>Optimize for thorough scan</example>
    [DataMember]
    public string WorkflowRule { get; set; }

    /// <summary>
    ///     The Id of Core Pool
    /// </summary>
    /// <example>b5032e52-3a70-4de9-a31d-cae6d1747f3d</example>
    [DataMember]
    public string CorePoolId { get; set; }
    
    /// <summary>
    /// Copies each field one for one, filling no defaults, so nulls pass through unchanged; a null
    /// request throws NullReferenceException.
    /// </summary>
    internal static CreateMetaDefenderCoreCommandRequest ConvertToCreateMetadefenderCommandRequest(
        AddOrUpdateMetaDefenderCoreCommandRequestBase request)
    {
        return new CreateMetaDefenderCoreCommandRequest()
        {
            ApiKey = request.ApiKey,
            CorePoolId = request.CorePoolId,
            Timeout = request.Timeout,
            Id = request.Id,
            Url = request.Url,
            UserAgent = request.UserAgent,
            WorkflowRule = request.WorkflowRule
        };
    }

    /// <summary>
    /// Same field-for-field copy as the create converter, but it targets the test command, so the
    /// update pipeline can probe the settings before persisting.
    /// </summary>
    internal static TestMetaDefenderCoreCommandRequest ConvertToTestMetadefenderCoreCommandRequest(
        AddOrUpdateMetaDefenderCoreCommandRequestBase request)
    {
        return new TestMetaDefenderCoreCommandRequest()
        {
            ApiKey = request.ApiKey,
            CorePoolId = request.CorePoolId,
            Timeout = request.Timeout,
            Id = request.Id,
            Url = request.Url,
            UserAgent = request.UserAgent,
            WorkflowRule = request.WorkflowRule
        };
    }
}
