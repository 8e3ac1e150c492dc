/*
 * Builds the ObjectInformation entry for one SMB object in a scan, with an optional object id.
 */
using jalridex.mdss.grpc.client;

namespace jalridex.mdss.discovery.smb.service;

internal interface IObjectEntryHandler
{
    ObjectInformation CreateObjectInformation(SmbObject storageObject, string scanId, string? objectId = null);
}
