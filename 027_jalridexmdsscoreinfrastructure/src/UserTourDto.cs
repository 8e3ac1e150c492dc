/*
 * Records a finalized tour type and its date; an unset FinalizedDate holds DateTime.MinValue.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.core.infrastructure
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
    [Serializable]
    public sealed class UserTourDto
    {
        public UserTourType TourType { get; set; }
        public DateTime FinalizedDate { get; set; }
    }
}
