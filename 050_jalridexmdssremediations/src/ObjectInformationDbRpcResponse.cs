using System;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations
{
    /// <summary>
    /// Represents the response to an object information event from the database.
    /// </summary>
    [Serializable]
    public sealed class ObjectInformationDbRpcResponse : RpcResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectInformationDbRpcResponse"/> class.
        /// </summary>
        public ObjectInformationDbRpcResponse()
        {
        }
    }
}
