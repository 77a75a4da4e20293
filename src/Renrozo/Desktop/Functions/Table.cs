/*
 * Applies a query transform only when a condition is true and otherwise returns the query
 * unchanged, so optional steps can stay in one fluent chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore.Query;

namespace Renrozo.Desktop.Functions;

public static class Table
{
    public static IQueryable<T> If<T>(this IQueryable<T> queryable, bool condition, Func<IQueryable<T>, IQueryable<T>> transform)
    {
        return condition ? transform(queryable) : queryable;
    }
    
    /// <summary>
    /// Taking the includable type lets the transform chain ThenInclude onto the preceding Include.
    /// The last overload does the same after an Include of a collection.
    /// </summary>
    public static IQueryable<T> If<T, TProperty>(this IIncludableQueryable<T, TProperty> queryable, bool condition, Func<IIncludableQueryable<T, TProperty>, IQueryable<T>> transform) where T : class
    {
        return condition ? transform(queryable) : queryable;
    }

    public static IQueryable<T> If<T, TProperty>(this IIncludableQueryable<T, IEnumerable<TProperty>> queryable, bool condition, Func<IIncludableQueryable<T, IEnumerable<TProperty>>, IQueryable<T>> transform) where T : class
    {
        return condition ? transform(queryable) : queryable;
    }
}
