namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Define the response for the <see cref="ImportMdCoreServersCommandRequest"/>.
/// </summary>
internal sealed class ImportMdCoreServersCommandResponse : RestResponse
{
}
