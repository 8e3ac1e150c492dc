/*
 * Internal holder for a ProcessFileDto, a scan model and a storage model, with a Success or Error
 * outcome. It has no data contract.
 */
namespace jalridex.mdcs.api.gateway
{
    internal sealed class ProcessFilePrerequisitesData
    {
        internal ProcessFileDto ProcessFileDto { get; init; }

        internal mdcs.models.Scan Scan { get; init; }

        internal mdcs.models.Storage Storage { get; init; }

        internal ResultType Result { get; init; }

        internal enum ResultType
        {
            Success,

            Error
        }
    }
}
