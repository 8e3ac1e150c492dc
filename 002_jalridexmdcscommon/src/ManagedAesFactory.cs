/*
 * Builds ManagedAes instances over a SaltedCryptoKey that derives a 32-byte key from a passphrase
 * and uses the fixed _defaultIv. The passphrase is the stored key, read once on first use through
 * Lazy, or the built-in one when none is stored.
 */
namespace jalridex.mdcs.common
{
    public sealed class ManagedAesFactory:IManagedAesFactory
    {
        private readonly byte[] _defaultIv = new byte[] { 0xDF, 0x55, 0x50, 0xE7, 0x75, 0x9A, 0x40, 0xBA, 0x5C, 0xD2, 0x7C, 0x20, 0x0F, 0x26, 0xEA, 0xCE };
        private readonly Lazy<string?>? _storedKey;

        public ManagedAesFactory() { }

        /// <summary>
        /// The key a rotation stored (read once, when first needed) is the current key; the built-in key while none is stored.
        /// </summary>
        public ManagedAesFactory(Func<string?> storedKey) => _storedKey = new Lazy<string?>(storedKey);

        public IManagedAes CreateManagedAes() =>
            _storedKey?.Value is { } key ? CreateManagedAes(key) : CreateManagedAesUsingObfuscatedKey();

        public IManagedAes CreateManagedAes(string key) => new ManagedAes(new SaltedCryptoKey(key, 32, _defaultIv));

        public IManagedAes CreateManagedAesUsingObfuscatedKey()
        {
            var obf = new NaiveObfuscator(ObfuscatingMethod.Trump);
            return new ManagedAes(new SaltedCryptoKey(obf.Get, 32, _defaultIv));
        }
    }
}
