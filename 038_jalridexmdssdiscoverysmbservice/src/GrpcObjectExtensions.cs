/*
 * Builds a structured log template for an SMB object, with values in placeholder order. The
 * last-modified date is logged in UTC.
 */
using jalridex.mdcs.common;
using jalridex.mdss.grpc.client;

namespace jalridex.mdss.discovery.smb.service;

internal static class GrpcObjectExtensions
{
    public static TemplateLog GetLogInfo(this SmbObject smbObject)
    {
        return new TemplateLog(
            "(objectPath: {objectPath}; objectSize: {objectSize}; objectHash: {objectHash}; objectLastModified: {objectLastModified})",
            new object[] { smbObject.Path, smbObject.Size, smbObject.Hash, smbObject.LastModifiedDate.ToUniversalTime() });
    }
}
