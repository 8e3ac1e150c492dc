/*
 * Immutable record holding a KMS key id, an encryption context and a KMS type that defaults to
 * zero.
 */
using System.Collections.Generic;

namespace jalridex.mdcs.amazon;

public sealed record EncryptionMaterials(string KmsKeyId, Dictionary<string, string> EncryptionContext, int KmsType = 0);
