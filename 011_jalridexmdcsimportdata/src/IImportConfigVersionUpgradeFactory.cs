/*
 * Supplies the upgrade steps to apply for a given configuration version.
 */
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.import.data;

public interface IImportConfigVersionUpgradeFactory
{
    IEnumerable<IImportConfigUpgrade> GetUpgrades(Version configVersion);
}
