/*
 * Reports whether a delete took effect; only this assembly can set it.
 */
namespace jalridex.mdcs.box
{
    public sealed class DeleteBoxItemResult
    {
        public bool IsDeleted { get; internal init; }
    }
}
