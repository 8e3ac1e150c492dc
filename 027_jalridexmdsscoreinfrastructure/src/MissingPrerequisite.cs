/*
 * Names a missing prerequisite; plural aliases share the singular members' values.
 */
namespace jalridex.mdss.core.infrastructure;

public enum MissingPrerequisite
{
    File,
    Storage,
    Scan,
    ScanInstance,
    Workflow,
    Account,
    PasswordArchiveNeeded,
    Files = File,
    Scans = Scan,
    Storages = Storage,
    Accounts = Account,
}
