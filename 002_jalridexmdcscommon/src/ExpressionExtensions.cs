using System.Linq.Expressions;

namespace jalridex.mdcs.common;

public static class ExpressionExtensions
{
    /// <summary>
    /// Chains two expressions of the form x => x.A(...): the result applies first, then second,
    /// e.g. two SetProperty call chains become one.
    /// </summary>
    public static Expression<Func<T, T>> Combine<T>(this Expression<Func<T, T>> first, Expression<Func<T, T>> second)
    {
        var body = new ParameterReplacer(second.Parameters[0], first.Body).Visit(second.Body);
        return Expression.Lambda<Func<T, T>>(body, first.Parameters);
    }

    private sealed class ParameterReplacer(ParameterExpression parameter, Expression replacement) : ExpressionVisitor
    {
        protected override Expression VisitParameter(ParameterExpression node) =>
            node == parameter ? replacement : base.VisitParameter(node);
    }
}
