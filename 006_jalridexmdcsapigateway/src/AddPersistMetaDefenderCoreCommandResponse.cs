/*
 * Answer to the add-persist command, adding nothing to the shared result.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class AddPersistMetaDefenderCoreCommandResponse : AddOrUpdateMetaDefenderCoreCommandResponse
{
}
