/*
 * Core server changes that get logged: add, update or delete.
 */
namespace jalridex.mdcs.models;

public enum MetaDefenderLogAction
{
    Add,
    Update,
    Delete
}
