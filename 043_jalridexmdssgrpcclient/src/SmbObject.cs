/*
 * Immutable record carrying one entry's name, path, hash, size, three timestamps and object type.
 */
using System;
using jalridex.mdcs.common;

namespace jalridex.mdss.grpc.client;

/// <summary>
/// Record equality compares all eight values, so differing access times make entries unequal.
/// </summary>
public sealed record SmbObject(
    string Name,
    string Path,
    string Hash,
    long Size,
    DateTime LastModifiedDate,
    DateTime CreatedDate,
    DateTime LastAccessTime,
    ObjectTypeStat ObjectTypeStat
);
