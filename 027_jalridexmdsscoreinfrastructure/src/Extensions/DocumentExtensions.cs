/*
 * Turns one object or a sequence into anonymous filter objects with Id, Type and text forms of
 * Scanners and Extensions, and maps operation codes to HTTP status codes.
 */
using jalridex.mdss.core.infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace jalridex.mdss.core.infrastructure.Extensions;

public static class DocumentExtensions
{
    public static IEnumerable<dynamic> MapToDocumentPolicyFilters(this object input)
    {
        if (input == null)
        {
            return null;
        }

        // Typed DocumentPolicyModel sequences match first, and any other single object becomes a
        // one-element sequence; the mapping is deferred until the result is enumerated.
        return input switch
        {
            IEnumerable<DocumentPolicyModel> collection => collection.Select(MapSingleFilter),
            IEnumerable<dynamic> dynCollection => dynCollection.Select(MapSingleFilter),
            _ => new[] { MapSingleFilter(input) }
        };
    }

    private static dynamic MapSingleFilter(dynamic filter)
    {
        if (filter == null)
        {
            return null; 
        }

        return new
        {
            filter.Id,
            Scanners = filter.Scanners?.ToString(),
            filter.Type,
            Extensions = filter.Extensions?.ToString()
        };
    }
    public static int CalculateHttpStatusCode(int operationPQResult)
    {
        switch (operationPQResult)
        {
            case 1000:
                return (int)HttpStatusCode.Created;
            case 1001:
                return (int)HttpStatusCode.OK;
            // For example, 1000 yields 201 Created and 1001 yields 200 OK, while any other code is
            // returned unchanged.
            default:
                return operationPQResult;
        }

    }
}
