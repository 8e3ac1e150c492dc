/*
 * Base reply for RPC calls, holding a result code, a response key and a message. Subclasses that
 * declare their own Result property hide this one.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public class RpcResponse
    {
        [DataMember]
        public ResultType Result { get; set; }
        [DataMember]
        public string ResponseKey { get; set; }
        [DataMember]
        public string ResponseMessage { get; set; }

        [DataContract]
        public enum ResultType
        {
            [EnumMember]
            Success = 0,
            [EnumMember]
            Error = 1,
            [EnumMember]
            InternalError = 2,

            // The name the terraform service uses for Success.
            Succeed = Success,
            /// <summary>
            /// NotFound is 3 here but 2 in GetTerraformScriptRpcResponse.ResultType, so numbers do
            /// not carry over between the two enums.
            /// </summary>
            [EnumMember]
            NotFound = 3,
        }
    }

}
