/*
 * Direction of a configuration transfer: import or export.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ImportExportAction
{
    Import,
    Export,
}
