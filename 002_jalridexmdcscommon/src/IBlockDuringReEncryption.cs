namespace jalridex.mdcs.common;

/// <summary>
/// Marks a MediatR request that must not run while stored secrets are being re-encrypted.
/// </summary>
public interface IBlockDuringReEncryption;
