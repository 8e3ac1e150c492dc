/*
 * Maps reset tokens between entity and DTO. The DTO has no Id, so an entity built from it always
 * gets a new one.
 */
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

public static class ResetTokenMapperExtensions
{
    /// <summary>
    /// Returns null for a null token; the entity's Id is not copied into the DTO.
    /// </summary>
    internal static ResetTokenDto? ToDto(this ResetToken resetToken)
    {
        if (resetToken == null)
            return null;

        return new ResetTokenDto
        {
            UserId = resetToken.UserId,
            SecureToken = resetToken.SecureToken,
            StartValidityTime = resetToken.StartValidityTime,
            EndValidityTime = resetToken.EndValidityTime
        };
    }

    internal static IEnumerable<ResetTokenDto>? ToDtos(this IEnumerable<ResetToken>? resetTokens)
    {
        if (resetTokens == null)
            return null;

        // Null elements become null items through ToDto's check; the mapping is deferred until
        // enumeration.
        return resetTokens.Select(x => x.ToDto());
    }

    /// <summary>
    /// Assigns a fresh version 7 GUID as the Id; the validity window is copied unchanged and is not
    /// checked here.
    /// </summary>
    internal static ResetToken ToEntity(this ResetTokenDto resetToken)
        => new ResetToken
        {
            Id = Guid.CreateVersion7().ToString(),
            UserId = resetToken.UserId,
            SecureToken = resetToken.SecureToken,
            StartValidityTime = resetToken.StartValidityTime,
            EndValidityTime = resetToken.EndValidityTime
        };
}
