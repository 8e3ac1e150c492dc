/*
 * Builds the name-value MergeField pairs that email templates are filled with. Each field's name
 * comes from its factory method through nameof, so renaming a method renames the field. A second
 * class builds image fields whose values are PNG paths under the application's base directory.
 */
using jalridex.mdcs.smtp;

namespace jalridex.mdcs.notification.service;

internal static class MergeFieldFactory
{
    /// <summary>
    /// Evaluated on every call, so each mail gets the UTC year at the moment it is built, not when
    /// the process started.
    /// </summary>
    public static MergeField CurrentYear() => new(nameof(CurrentYear), DateTime.UtcNow.Year.ToString());
    public static MergeField UserFullName(string value) => new(nameof(UserFullName), value);
    public static MergeField UserEmail(string value) => new(nameof(UserEmail), value);
    public static MergeField UserUserName(string value) => new(nameof(UserUserName), value);
    public static MergeField UserUrl(string value) => new(nameof(UserUrl), value);
    public static MergeField UserRegistrationDate(string value) => new(nameof(UserRegistrationDate), value);
    public static MergeField UserNextSteps(string value) => new(nameof(UserNextSteps), value);
    public static MergeField AdminFullName(string value) => new(nameof(AdminFullName), value);
    public static MergeField AdminEmail(string value) => new(nameof(AdminEmail), value);
    public static MergeField ProcessedDate(string value) => new(nameof(ProcessedDate), value);
    public static MergeField ProcessingResult(string value) => new(nameof(ProcessingResult), value);
    public static MergeField FileName(string value) => new(nameof(FileName), value);
    public static MergeField FilePath(string value) => new(nameof(FilePath), value);
    public static MergeField FileOwnerDetails(string value) => new(nameof(FileOwnerDetails), value);
    public static MergeField SourceStorageDetails(string value) => new(nameof(SourceStorageDetails), value);
    public static MergeField BlockedReason(string value) => new(nameof(BlockedReason), value);
    public static MergeField RemediationDetails(string value) => new(nameof(RemediationDetails), value);
    public static MergeField ScanName(string value) => new(nameof(ScanName), value);
    public static MergeField ScanDetails(string value) => new(nameof(ScanDetails), value);
    public static MergeField Link(string value) => new(nameof(Link), value);
}

internal static class MergeFieldIconFactory
{
    /// <summary>
    /// The value is a file path, not display text. For example, Logo resolves to the base directory
    /// combined with Templates/images/Logo.png.
    /// </summary>
    private static MergeField Icon(string name) => new(name, Path.Combine(AppContext.BaseDirectory, "Templates", "images", name + ".png"));

    /// <summary>
    /// Expression-bodied properties build a new MergeField and path on every read, with nothing
    /// cached.
    /// </summary>
    public static MergeField Logo => Icon(nameof(Logo));
    public static MergeField TopImage => Icon(nameof(TopImage));
    public static MergeField User => Icon(nameof(User));
}
