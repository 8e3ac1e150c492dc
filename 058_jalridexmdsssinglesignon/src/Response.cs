/*
 * Common response shape: a result code plus a response key, message and message parameters;
 * derived responses may hide Result with their own codes.
 */
using System.Runtime.Serialization;

namespace jalridex.mdss.singlesignon;

[DataContract]
public class Response
{
    public enum ResultType
    {
        Success = 0,
        /// <summary>
        /// Ok is an alias with the same value as Success.
        /// </summary>
        Ok = Success,
        Error = 1
    }

    public ResultType Result { get; internal init; }

    [DataMember]
    public string ResponseKey { get; set; }

    [DataMember]
    public string ResponseMessage { get; set; }

    [DataMember]
    public Dictionary<string, string> ResponseMessageParams { get; set; }
}
