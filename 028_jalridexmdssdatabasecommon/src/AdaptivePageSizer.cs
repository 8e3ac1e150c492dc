using Serilog;

namespace jalridex.mdss.database.common;

/// <summary>
/// Sizes the batches of a paginated delete from how long each batch took: fast full batches double
/// the size, batches over the target shrink it by a quarter, and batches over the maximum halve it
/// and ask for a pause as long as the overrun.
/// </summary>
public sealed class AdaptivePageSizer(int initialPageSize, int minPageSize, int maxPageSize, long targetBatchMilliseconds, long maxBatchMilliseconds)
{
    private int _batches;
    private long _rows;
    private long _elapsedMilliseconds;

    public int CurrentPageSize { get; private set; } = Math.Clamp(initialPageSize, minPageSize, maxPageSize);

    /// <summary>
    /// Records one batch and returns the pause to wait before the next (zero for none).
    /// </summary>
    public TimeSpan RecordBatchResult(int affectedRows, long elapsedMilliseconds)
    {
        _batches++;
        _rows += affectedRows;
        _elapsedMilliseconds += elapsedMilliseconds;

        if (elapsedMilliseconds > maxBatchMilliseconds)
        {
            CurrentPageSize = Math.Max(minPageSize, CurrentPageSize / 2);
            return TimeSpan.FromMilliseconds(elapsedMilliseconds - maxBatchMilliseconds);
        }

        if (elapsedMilliseconds > targetBatchMilliseconds)
            CurrentPageSize = Math.Max(minPageSize, CurrentPageSize * 3 / 4);
        else if (affectedRows >= CurrentPageSize && elapsedMilliseconds * 2 < targetBatchMilliseconds)
            CurrentPageSize = (int)Math.Min(maxPageSize, CurrentPageSize * 2L);

        return TimeSpan.Zero;
    }

    public void LogSummary() =>
        Log.Information("Paginated operation: {Batches} batches, {Rows} rows in {ElapsedMilliseconds} ms, final page size {PageSize}",
            _batches, _rows, _elapsedMilliseconds, CurrentPageSize);
}
