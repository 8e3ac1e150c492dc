/*
 * Change states numbered from 0; Added is an alias that shares Changed's value 3.
 */
namespace jalridex.mdcs.api.gateway
{
    internal enum ChangeStatus
    {
        Enabled,
        Disabled,
        NotChanged,
        Changed,
        Added = Changed
    }
}
