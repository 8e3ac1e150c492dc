/*
 * Contract exposing a symmetric key and its IV as raw byte arrays.
 */
namespace jalridex.mdcs.common;

public interface ICryptoKey
{
    byte[] Key { get; }
    byte[] Iv { get; }
}
