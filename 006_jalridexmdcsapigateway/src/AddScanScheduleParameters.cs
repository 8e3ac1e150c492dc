/*
 * Request body for adding a scan schedule; it adds nothing to its base.
 */
using MongoDB.Bson;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class AddScanScheduleParameters : ScanScheduleParameters
    {

    }
}
