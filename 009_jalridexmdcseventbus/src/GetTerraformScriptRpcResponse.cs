/*
 * RPC reply for a terraform script request. Alongside the script and storage id, it returns the
 * cloud settings the script was built from. It declares its own Result of the nested ResultType,
 * which hides the inherited RpcResponse.Result. Code that holds this object typed as RpcResponse
 * reads the base property, not this one.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public sealed class GetTerraformScriptRpcResponse : RpcResponse
    {
        [DataMember]
        public ResultType Result { get; set; }
        [DataMember]
        public string TerraformScript { get; set; }
        [DataMember]
        public string StorageId { get; set; }
        [DataMember]
        public bool IsEventBridgeEnabled { get; set; }
        [DataMember]
        public string Prefix { get; set; }
        [DataMember]
        public string AssumeRoleArn { get; set; }
        [DataMember]
        public string Region { get; set; }
        [DataMember]
        public string AccessKey { get; set; }
        [DataMember]
        public string BucketName { get; set; }
        [DataMember]
        public string ApiValue { get; set; }
        [DataMember]
        public string ApiEndpoint { get; set; }
        [DataMember]
        public bool UseIamRole { get; set; }

        [DataContract]
        public enum ResultType
        {
            [EnumMember]
            Success = 0,
            [EnumMember]
            Error = 1,
            [EnumMember]
            NotFound = 2,

            // The names the terraform service uses: a script not generated yet is a Warning.
            Succeed = Success,
            /// <summary>
            /// The aliases have no EnumMember attribute and share numbers with real members:
            /// Succeed is 0 and Warning is 2. So Result == Warning is true whenever NotFound is
            /// set, and ToString may return either name.
            /// </summary>
            Warning = NotFound,
        }
    }
}
