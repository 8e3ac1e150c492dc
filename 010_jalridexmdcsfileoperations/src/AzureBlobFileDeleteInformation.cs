/*
 * Adds a blob name to the base delete credentials and source.
 */
namespace jalridex.mdcs.@file.operations;

sealed class AzureBlobFileDeleteInformation : FileDeleteInformation
{
    public string Name { get; init; }
}
