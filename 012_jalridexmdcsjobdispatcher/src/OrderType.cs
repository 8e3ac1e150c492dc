/*
 * Sort direction. Descending is 0, so an unset value means descending.
 */
namespace jalridex.mdcs.job.dispatcher;

public enum OrderType
{
    Descending,
    Ascending
}
