/*
 * Carries an issued authentication token: the owning user, its token type and string, and its
 * expiry time. Required properties must be set in the object initializer.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.core.infrastructure
{
    /// <summary>
    /// Authentication Token Data Transfer Object
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
    public sealed class AuthTokenDto
    {
        #region Public Properties

        /// <summary>
        /// Id and TenantId are optional, so a token can be built before it has an identifier or
        /// without a tenant.
        /// </summary>
        public string Id { get; init; }

        public required string UserId { get; init; }

        public required AuthTokenType TokenType { get; init; }

        public required string TokenString { get; init; }

        public required DateTime Expires { get; init; }

        public string TenantId { get; init; }

        #endregion Public Properties
    }
}
