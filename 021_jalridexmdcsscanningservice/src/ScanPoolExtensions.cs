/*
 * Gives a scan pool a unique name before it is stored, when its name is already taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalridex.mdcs.scanning.service
{
    internal static class ScanPoolExtensions
    {
        public static void RenamePoolIfItExists(this ScanPool scanPool, IEnumerable<ScanPool> existingScanPools)
        {
            // Names compare ordinally and case-sensitively, so "Pool" and "pool" do not clash.
            var matchingNamePool = existingScanPools.Any(existingScanPool => string.Equals(scanPool.Name, existingScanPool.Name));
            if (matchingNamePool)
            {
                // Renames in place, for example "Scan" becomes "Scan_" followed by a new GUID; the
                // result is not checked again.
                scanPool.Name = $"{scanPool.Name}_{Guid.NewGuid()}";
            }
        }
    }
}
