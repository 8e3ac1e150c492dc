/*
 * Query reply. Its internal ResultType and Result hide RestResponse's, so the handler's numeric
 * cast targets this enum. Only the DTO is a data member.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class GetTerraformScriptQueryResponse : RestResponse
    {
        internal enum ResultType
        {
            Success,
            Error,
            NotFound
        }

        internal GetTerraformScriptQueryResponse.ResultType Result { get; init; }

        [DataMember]
        public TerraformScriptDto TerraformScriptDto { get; set; }
    }
}
