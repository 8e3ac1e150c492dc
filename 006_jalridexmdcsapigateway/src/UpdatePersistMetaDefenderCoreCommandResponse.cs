/*
 * Answer to the persist-update command; its Result is passed on to the caller.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class UpdatePersistMetaDefenderCoreCommandResponse : AddOrUpdateMetaDefenderCoreCommandResponse
{
}
