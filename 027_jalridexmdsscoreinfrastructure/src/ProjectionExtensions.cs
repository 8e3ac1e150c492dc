/*
 * Projects each element through a compiled selector into a dictionary that holds the result's Id
 * property when it has one, plus the property named after type V, which must exist. A null
 * selector returns the source unchanged. A selector whose body is not a member access, optionally
 * wrapped in a conversion, throws at call time, while missing-property errors surface only during
 * enumeration.
 */
using jalridex.mdcs.common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace jalridex.mdss.core.infrastructure
{
    static class ProjectionExtensions
    {
        public static IEnumerable<T> ApplyCustomProjection<T, V>(this IEnumerable<T> queryableSource, Expression<Func<V, dynamic>> selector)
        {
            var sourceType = typeof(V).Name;

            if (selector == null)
                return queryableSource;

            var memberExpression = selector.Body switch
            {
                MemberExpression mem => mem,
                UnaryExpression { Operand: MemberExpression mem2 } => mem2,
                _ => throw new JalridexException("Invalid projection expression.")
            };

            var compiledSelector = selector.Compile();

            return queryableSource.Select(item =>
            {
                // The cast through object lets T and V differ at compile time, but each item must
                // actually be a V.
                var selectedItem = compiledSelector((V)(object)item);
                var type = selectedItem.GetType();
                Dictionary<string, object> result = new Dictionary<string, object>();

                PropertyInfo idProp = type.GetProperty("Id");
                if (idProp != null)
                {
                    result.Add("Id", idProp.GetValue(selectedItem));
                }

                PropertyInfo sourceProperty = type.GetProperty(sourceType);
                if (sourceProperty != null)
                {
                    result.Add(sourceType, sourceProperty.GetValue(selectedItem));
                }
                else
                {
                    throw new JalridexException($"Property with name {sourceType} not found.");
                }

                // Casting back only succeeds when T can hold a Dictionary<string, object>, such as
                // object.
                return (T)(object)result;
            });
        }
    }
}
