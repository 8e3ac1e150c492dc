/*
 * Selects which key an API key lookup uses, with fixed integer values.
 */
namespace jalridex.mdss.identity.service;

internal enum ApiKeyQueryType
{
    QueryById = 0,
    QueryByUserId = 1,
    QueryByValue = 2,
    QueryByDecryptedValue = 3
}
