/*
 * Adds tenant-scoped bulk delete and audited bulk update to EF Core queries. Both pass the source
 * through CheckMultitenantAndApplyTenantFilter, which adds a TenantId filter only when
 * MULTI_TENANT_ENABLED is true and the entity implements IMultiTenant. The update path first
 * rewrites the caller's SetProperty chain so that DateTime values are UTC. It then combines that
 * chain with the LastUpdated assignment and issues a single ExecuteUpdateAsync.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdcs.common;

public static partial class IQueryableEfExtensions
{
    /// <summary>
    /// Returns the number of rows deleted. When the flag is off, matching rows of every tenant are
    /// deleted.
    /// </summary>
    public static async Task<int> ExecuteTenantDeleteAsync<TEntity>(this IQueryable<TEntity> source, ITenantProvider tenantProvider, CancellationToken ct = default) where TEntity : class, IMultiTenant
    {
        source = CheckMultitenantAndApplyTenantFilter(source, tenantProvider);

        return await source.ExecuteDeleteAsync(ct);
    }

    /// <summary>
    /// TEntity only has to be IAuditable, so whether the tenant filter applies is decided at
    /// runtime from the type.
    /// </summary>
    public static async Task<int> ExecuteAuditedUpdateAsync<TEntity>(this IQueryable<TEntity> source, 
        Expression<Func<SetPropertyCalls<TEntity>, SetPropertyCalls<TEntity>>> updateDefinition, 
        ITenantProvider tenantProvider,
        CancellationToken ct = default) where TEntity : class, IAuditable
    {
        var visitor = new UtcDateTimeExpressionVisitor();
        // The visitor only replaces nodes inside the lambda body, so the result keeps the original
        // delegate type and the cast holds.
        var fixedDefinition = (Expression<Func<SetPropertyCalls<TEntity>, SetPropertyCalls<TEntity>>>)visitor.Visit(updateDefinition!);
        
        source = CheckMultitenantAndApplyTenantFilter(source, tenantProvider);
        var lastUpdated = UpdateLastUpdated<TEntity>();

        var combinedExpression = fixedDefinition.Combine(lastUpdated);
        return await source.ExecuteUpdateAsync(combinedExpression, ct);
    }

    /// <summary>
    /// Reads the variable on every call, so a change to the process environment takes effect on the
    /// next query.
    /// </summary>
    private static bool IsMultiTenantEnabled()
    {
        var envValue = Environment.GetEnvironmentVariable("MULTI_TENANT_ENABLED");

        if (string.IsNullOrWhiteSpace(envValue))
        {
            return false;
        }

        // bool.TryParse ignores case and surrounding whitespace. "TRUE" enables filtering, while
        // "1" or "yes" fail to parse and leave it disabled.
        return bool.TryParse(envValue, out var result) && result;
    }

    private static IQueryable<TEntity> CheckMultitenantAndApplyTenantFilter<TEntity>(IQueryable<TEntity> source, ITenantProvider tenantProvider)
    {
        if (IsMultiTenantEnabled() && typeof(IMultiTenant).IsAssignableFrom(typeof(TEntity)))
        {
            // IQueryable<T> is covariant, so a reference-type source can be viewed as
            // IQueryable<IMultiTenant> for the filter. Cast<TEntity> then restores the caller's
            // element type.
            return ApplyTenantFilter((IQueryable<IMultiTenant>)source, tenantProvider).Cast<TEntity>();
        }

        return source;
    }

    private static IQueryable<TEntity> ApplyTenantFilter<TEntity>(IQueryable<TEntity> source, ITenantProvider tenantProvider) where TEntity : class, IMultiTenant
    {
        // The comparison reads tenantProvider.TenantId through the closure, which EF sends as a
        // query parameter.
        return source.Where(e => e.TenantId == tenantProvider.TenantId);
    }

    private sealed class UtcDateTimeExpressionVisitor : ExpressionVisitor
    {
        /// <summary>
        /// Matches any two-argument SetProperty call. Visiting node.Object as well reaches the
        /// earlier calls of a chain such as s.SetProperty(a).SetProperty(b), so every assignment is
        /// checked.
        /// </summary>
        protected override Expression VisitMethodCall([NotNull] MethodCallExpression node)
        {
            // Detect SetProperty method calls
            if (node is { Method.Name: nameof(SetPropertyCalls<object>.SetProperty), Arguments.Count: 2 })
            {
                var propertyExpr = node.Arguments[0];
                // When the value is a lambda over the entity, FixDateTimeToUtc reaches its default
                // case and leaves the value for EF to translate.
                var valueExpr = node.Arguments[1];

                // Only process DateTime properties
                var fixedValue = FixDateTimeToUtc(valueExpr);
                
                // If the value was modified, rebuild the SetProperty call
                if (fixedValue != valueExpr)
                {
                    return Expression.Call(Visit(node.Object), node.Method, propertyExpr, fixedValue);
                }
            }
            return base.VisitMethodCall(node);
        }

        private static Expression FixDateTimeToUtc(Expression expr)
        {
            switch (expr)
            {
                // Constant: e.g. = 4/21/2025 10:30 PM
                case ConstantExpression constExpr:
                {
                    return GetConstExpression(constExpr);
                }
                // For variables, members, method calls e.g. = expensePayment.PaymentDate, = DateTime.Now, = GetSomeDate()
                case MemberExpression or NewExpression or MethodCallExpression:
                {
                    // Compiles and runs the expression immediately, so a value such as
                    // DateTime.Now is fixed at call time and sent as a constant.
                    return EvaluateDateTime(expr);
                }
                // e.g. = (DateTime?) expensePayment.PaymentDate
                case UnaryExpression unary:
                {
                    var fixedOperand = FixDateTimeToUtc(unary.Operand);
                    return FixUnaryIfChanged(unary, fixedOperand);
                }
                default:
                {
                    return expr;
                }
            }
        }

        /// <summary>
        /// ToUniversalTime treats Unspecified as local time: on a UTC+2 host, an Unspecified 10:30
        /// becomes 08:30 UTC. Values already marked Utc are returned unchanged.
        /// </summary>
        private static ConstantExpression GetConstExpression(ConstantExpression constExpr)
        {
            if (constExpr.Type == typeof(DateTime))
            {
                var dt = (DateTime)constExpr.Value!;
                if (dt.Kind != DateTimeKind.Utc)
                {
                    return Expression.Constant(DateTime.SpecifyKind(dt.ToUniversalTime(), DateTimeKind.Utc), typeof(DateTime));
                }
            }
            else if (constExpr.Type == typeof(DateTime?))
            {
                var dtNullable = (DateTime?)constExpr.Value;
                if (dtNullable.HasValue && dtNullable.Value.Kind != DateTimeKind.Utc)
                {
                    return Expression.Constant(new DateTime?(DateTime.SpecifyKind(dtNullable.Value.ToUniversalTime(), DateTimeKind.Utc)), typeof(DateTime?));
                }
            }
            return constExpr;
        }

        private static Expression EvaluateDateTime(Expression expr)
        {
            // Non-date types return before evaluation, so strings or numbers are never compiled
            // and invoked.
            var underlyingType = Nullable.GetUnderlyingType(expr.Type) ?? expr.Type;
            if (underlyingType != typeof(DateTime))
            {
                return expr;
            }

            // A null result, from a null DateTime? or a failed evaluation, does not match the
            // pattern, so the original expression is kept.
            var value = EvaluateExpression(expr);
            if (value is DateTime dt && dt.Kind != DateTimeKind.Utc)
            {
                dt = DateTime.SpecifyKind(dt.ToUniversalTime(), DateTimeKind.Utc);
                // Typing the constant as expr.Type keeps a DateTime? value as DateTime?, matching
                // the SetProperty signature.
                return Expression.Constant(dt, expr.Type);
            }

            return expr;
        }

        private static UnaryExpression FixUnaryIfChanged(UnaryExpression unary, Expression fixedOperand)
        {
            if (fixedOperand != unary.Operand)
            {
                // MakeUnary keeps the node's type and method, so a conversion such as DateTime to
                // DateTime? stays in place around the new operand.
                return Expression.MakeUnary(unary.NodeType, fixedOperand, unary.Type, unary.Method);
            }
            return unary;
        }
            
        private static object? EvaluateExpression(Expression expr)
        {
            try
            {
                return Expression.Lambda(expr).Compile().DynamicInvoke();
            }
            catch
            {
                // Any exception, including one thrown by user code inside the expression, yields
                // null, so the value is left unconverted.
                return null;
            }
        }
    }
}
