using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdcs.common;

public static partial class IQueryableEfExtensions
{
    /// <summary>
    /// The setter that stamps LastUpdated with the current UTC time on every audited update.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<TEntity>, SetPropertyCalls<TEntity>>> UpdateLastUpdated<TEntity>()
        where TEntity : class, IAuditable =>
        s => s.SetProperty(e => e.LastUpdated, (DateTime?)DateTime.UtcNow);
}
