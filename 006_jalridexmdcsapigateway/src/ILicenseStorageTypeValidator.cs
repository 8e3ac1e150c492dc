/*
 * Yields a single boolean validity answer, with no arguments or asynchrony.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal interface ILicenseStorageTypeValidator
    {
        bool IsValid();
    }
}
