/*
 * Kind of encryption event logged: key generation or a cancelled request.
 */
namespace jalridex.mdss.core.infrastructure;

public enum EncryptionLogType
{
    KeyGeneration,
    RequestCancelledEncryptionInProgress,
}
