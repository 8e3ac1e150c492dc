/*
 * Reply to the clean request; it adds nothing to RestResponse's own members.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    sealed class CleanEventBridgeTerraformEnvCommandResponse : RestResponse
    {
    }
}
