/*
 * Answer to the persist-delete command, with no members of its own.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed  class DeletePersistMetaDefenderCoreCommandResponse : DeleteMetaDefenderCoreCommandResponse
{
}
