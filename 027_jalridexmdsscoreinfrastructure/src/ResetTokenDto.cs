/*
 * Holds a user's reset token together with the start and end of its validity window; every
 * property is required and can only be set at construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
    public sealed class ResetTokenDto
    {

        public required string UserId { get; init; }
        public required string SecureToken { get; init; }

        public required DateTime StartValidityTime { get; init; }
        
        public required DateTime EndValidityTime { get; init; }
    }
}
