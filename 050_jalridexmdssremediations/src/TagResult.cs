/*
 * Returned by ObjectTagger's push step: an optional last-modified time and a hash.
 */
using System;

namespace jalridex.mdss.remediations;

public class TagResult
{
    public DateTime? LastModified { get; init; }

    public string Hash { get; init; }
}
