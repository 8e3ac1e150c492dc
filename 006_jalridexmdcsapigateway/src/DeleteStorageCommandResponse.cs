/*
 * Result of a storage delete. It declares its own ResultType and Result, which hide the
 * RestResponse members of the same name, and it carries the affected storage, which may be null.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class DeleteStorageCommandResponse : RestResponse
    {
        internal enum ResultType
        {
            Success,
            Error,
            NotFound
        }

        internal DeleteStorageCommandResponse.ResultType Result { get; init; }

        internal Storage? Storage { get; init; }
    }
}
