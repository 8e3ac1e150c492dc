/*
 * Contract for reading an object's stored identity from its scanning data and for recording a scan
 * action against that identity.
 */
using jalridex.mdss.database.common;

namespace jalridex.mdcs.scanning.service;

public interface IObjectIdentityService
{
    Task AddScanActionOnObjectIdentity(ScanningData scanningData, CancellationToken cancellationToken = default);
    Task<ObjectIdentity> GetObjectIdentity(ScanningData scanningData, CancellationToken cancellationToken = default);
}
