/*
 * Outcomes of core server changes: success, unchanged, or failures such as duplicates, missing
 * items or removing a pool's last core.
 */
namespace jalridex.mdcs.models;

public enum MetaDefenderLogResult
{
    Success,
    Unchanged,
    DuplicateCore,
    SettingsInvalid,
    MetaDefenderRuleNotFound,
    MetaDefenderCoreError,
    MetaDefenderCoreNotFound,
    ServerIsInUse,
    CorePoolNotFound,
    LastMdCoreFromPool,
}
