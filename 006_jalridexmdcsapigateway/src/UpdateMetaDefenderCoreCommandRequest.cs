namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Send Update model
/// </summary>
public sealed class UpdateMetaDefenderCoreCommandRequest : AddOrUpdateMetaDefenderCoreCommandRequestBase
{
}
