/*
 * Direction of a configuration transfer: import or export.
 */
namespace jalridex.mdcs.models;

public enum ImportExportAction
{
    Import,
    Export
}
