/*
 * Reply to the run request; RestResponse's own members carry everything.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class RunEventBridgeTerraformScriptCommandResponse : RestResponse
    {
    }
}
