/*
 * Holds how many files each remediation action touched, split by action (tag, keep, move, copy,
 * delete) and by file outcome. Every counter is required and non-nullable, so any object
 * initializer must set all eleven, and the setters let totals be changed later.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public sealed class RemediationsStatisticsProjection
{
    /// <summary>
    /// Not every action has every outcome; for example there is no copy or delete counter for
    /// sanitized files.
    /// </summary>
    public required Int64 TaggingCount { get; set;  }
    public required Int64 KeepSanitizedCount { get; set;  }
    public required Int64 KeepAllowedCount { get; set;  }
    public required Int64 KeepBlockedCount { get; set;  }
    public required Int64 MoveAllowedCount { get; set;  }
    public required Int64 MoveSanitizedCount { get; set;  }
    public required Int64 MoveBlockedCount { get; set;  }
    public required Int64 CopyAllowedCount { get; set;  }
    public required Int64 CopyBlockedCount { get; set;  }
    public required Int64 DeleteBlockedCount { get; set;  }
    public required Int64 DeleteAllowedCount { get; set;  }

    /// <summary>
    /// A new zeroed instance per access; because the properties are required, adding a counter
    /// without listing it here stops this initializer from compiling.
    /// </summary>
    public static RemediationsStatisticsProjection Empty => new RemediationsStatisticsProjection()
    {
        TaggingCount = 0,
        KeepSanitizedCount = 0,
        KeepAllowedCount = 0,
        DeleteAllowedCount = 0,
        MoveAllowedCount = 0,
        CopyAllowedCount = 0,
        MoveBlockedCount = 0,
        CopyBlockedCount = 0,
        DeleteBlockedCount = 0,
        MoveSanitizedCount = 0,
        KeepBlockedCount = 0,
    };
}
