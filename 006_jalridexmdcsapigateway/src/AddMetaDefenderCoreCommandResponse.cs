using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Response model
/// </summary>
[DataContract]
public sealed class AddMetaDefenderCoreCommandResponse : AddOrUpdateMetaDefenderCoreCommandResponse
{
}
