/*
 * Tells whether a validate-storage event lacks required storage fields. CheckNullity is true when
 * any of the account, group or workflow ids, the name or the source is null. Only null is tested,
 * so empty strings pass, and the id checks run first and short-circuit the rest.
 */
namespace jalridex.mdss.storages;

public static class ValidateStorageEventExtensions
{
    public static bool CheckNullity(this ValidateStorageEvent validateStorageEvent) =>
        CheckIdsNullity(validateStorageEvent) || CheckPropertiesNullity(validateStorageEvent);

    private static bool CheckIdsNullity(ValidateStorageEvent validateStorageEvent) =>
        validateStorageEvent.StorageInformation.AccountId == null ||
        validateStorageEvent.StorageInformation.GroupId == null ||
        validateStorageEvent.StorageInformation.WorkflowId == null;

    private static bool CheckPropertiesNullity(ValidateStorageEvent validateStorageEvent) =>
        validateStorageEvent.StorageInformation.Name == null ||
        validateStorageEvent.StorageInformation.Source == null;
}
