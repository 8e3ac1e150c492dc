/*
 * Holds the result of a license check as a protobuf message: one overall ValidationResult plus up
 * to eight per-storage StorageLicenseResult sub-messages, each with a storage user count, a
 * licensed user count and a validity flag. WriteTo feeds InternalWriteTo, and CalculateSize must
 * count exactly the bytes it writes. MergeFrom(CodedInputStream) feeds InternalMergeFrom, which
 * dispatches on wire tags and keeps unrecognised fields in _unknownFields. The helpers
 * WriteResult, SizeOf, Merged and ReadResult give the eight storage fields one shared rule for
 * writing, sizing, merging and parsing. Default values (Valid, zero, false, null) are never
 * written, so after reading they look the same as a field that was never sent.
 */
using System;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace jalridex.mdcs.license.service.Licensing;

public sealed class LicenseValidationResponse : IMessage<LicenseValidationResponse>, IEquatable<LicenseValidationResponse>, IDeepCloneable<LicenseValidationResponse>, IBufferMessage
{
    /// <summary>
    /// One parser shared by every caller; its factory lambda gives each parse a fresh empty
    /// instance, so parsed messages never share state.
    /// </summary>
    private static readonly MessageParser<LicenseValidationResponse> _parser = new MessageParser<LicenseValidationResponse>(() => new LicenseValidationResponse());

    /// <summary>
    /// Holds fields with tags this type does not recognise. It stays null until such a field is
    /// read or merged, and it is written after the known fields, so those bytes survive a
    /// parse-and-write round trip.
    /// </summary>
    private UnknownFieldSet _unknownFields;

    /// <summary>
    /// Each wire tag used below is (field number &lt;&lt; 3) | wire type. For example, field 1 as a
    /// varint gives tag 8, and field 2 as a length-delimited message gives tag 18.
    /// </summary>
    public const int ValidationResultFieldNumber = 1;
    /// <summary>
    /// The enum's zero value, Valid, is treated as "not set" in hashing, writing, sizing and
    /// merging.
    /// </summary>
    private Types.ValidationResult validationResult_;
    public const int AmazonS3LicenseResultFieldNumber = 2;
    /// <summary>
    /// Sub-message fields start null, and null means absent: the field is skipped in writing,
    /// sizing and hashing.
    /// </summary>
    private Types.StorageLicenseResult amazonS3LicenseResult_;
    public const int OneDriveLicenseResultFieldNumber = 3;
    private Types.StorageLicenseResult oneDriveLicenseResult_;
    public const int BoxLicenseResultFieldNumber = 4;
    private Types.StorageLicenseResult boxLicenseResult_;
    public const int SmbLicenseResultFieldNumber = 5;
    private Types.StorageLicenseResult smbLicenseResult_;
    public const int AzureBlobLicenseResultFieldNumber = 6;
    private Types.StorageLicenseResult azureBlobLicenseResult_;
    public const int AlibabaCloudLicenseResultFieldNumber = 7;
    private Types.StorageLicenseResult alibabaCloudLicenseResult_;
    public const int GoogleCloudLicenseResultFieldNumber = 8;
    private Types.StorageLicenseResult googleCloudLicenseResult_;
    public const int AzureFilesLicenseResultFieldNumber = 9;
    private Types.StorageLicenseResult azureFilesLicenseResult_;

    public static MessageParser<LicenseValidationResponse> Parser => _parser;

    /// <summary>
    /// Index 4 picks this message's descriptor from the file-level descriptor set; reflection and
    /// JSON formatting rely on that index naming this type.
    /// </summary>
    public static MessageDescriptor Descriptor => LicensingReflection.Descriptor.MessageTypes[4];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public LicenseValidationResponse()
    {
    }

    /// <summary>
    /// Makes a deep copy. The enum is copied by value, each non-null sub-message is cloned (null
    /// stays null), and unknown fields are cloned too, so later edits to the copy do not reach
    /// other.
    /// </summary>
    public LicenseValidationResponse(LicenseValidationResponse other) : this()
    {
        validationResult_ = other.validationResult_;
        amazonS3LicenseResult_ = other.amazonS3LicenseResult_?.Clone();
        oneDriveLicenseResult_ = other.oneDriveLicenseResult_?.Clone();
        boxLicenseResult_ = other.boxLicenseResult_?.Clone();
        smbLicenseResult_ = other.smbLicenseResult_?.Clone();
        azureBlobLicenseResult_ = other.azureBlobLicenseResult_?.Clone();
        alibabaCloudLicenseResult_ = other.alibabaCloudLicenseResult_?.Clone();
        googleCloudLicenseResult_ = other.googleCloudLicenseResult_?.Clone();
        azureFilesLicenseResult_ = other.azureFilesLicenseResult_?.Clone();
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public LicenseValidationResponse Clone() => new LicenseValidationResponse(this);

    public Types.ValidationResult ValidationResult
    {
        get => validationResult_;
        set => validationResult_ = value;
    }

    /// <summary>
    /// The setters store the given reference as-is. An assigned StorageLicenseResult is therefore
    /// shared, and a later parse or merge into this message changes that shared instance in place.
    /// </summary>
    public Types.StorageLicenseResult AmazonS3LicenseResult
    {
        get => amazonS3LicenseResult_;
        set => amazonS3LicenseResult_ = value;
    }

    public Types.StorageLicenseResult OneDriveLicenseResult
    {
        get => oneDriveLicenseResult_;
        set => oneDriveLicenseResult_ = value;
    }

    public Types.StorageLicenseResult BoxLicenseResult
    {
        get => boxLicenseResult_;
        set => boxLicenseResult_ = value;
    }

    public Types.StorageLicenseResult SmbLicenseResult
    {
        get => smbLicenseResult_;
        set => smbLicenseResult_ = value;
    }

    public Types.StorageLicenseResult AzureBlobLicenseResult
    {
        get => azureBlobLicenseResult_;
        set => azureBlobLicenseResult_ = value;
    }

    public Types.StorageLicenseResult AlibabaCloudLicenseResult
    {
        get => alibabaCloudLicenseResult_;
        set => alibabaCloudLicenseResult_ = value;
    }

    public Types.StorageLicenseResult GoogleCloudLicenseResult
    {
        get => googleCloudLicenseResult_;
        set => googleCloudLicenseResult_ = value;
    }

    public Types.StorageLicenseResult AzureFilesLicenseResult
    {
        get => azureFilesLicenseResult_;
        set => azureFilesLicenseResult_ = value;
    }

    public override bool Equals(object other) => Equals(other as LicenseValidationResponse);

    /// <summary>
    /// Compares field by field, with nested messages going through object.Equals, so two nulls are
    /// equal and null against non-null is not. Unknown fields count too, so messages that differ
    /// only in unrecognised data are unequal.
    /// </summary>
    public bool Equals(LicenseValidationResponse other)
    {
        if (other == null) return false;
        if (ReferenceEquals(other, this)) return true;
        if (ValidationResult != other.ValidationResult) return false;
        if (!Equals(AmazonS3LicenseResult, other.AmazonS3LicenseResult)) return false;
        if (!Equals(OneDriveLicenseResult, other.OneDriveLicenseResult)) return false;
        if (!Equals(BoxLicenseResult, other.BoxLicenseResult)) return false;
        if (!Equals(SmbLicenseResult, other.SmbLicenseResult)) return false;
        if (!Equals(AzureBlobLicenseResult, other.AzureBlobLicenseResult)) return false;
        if (!Equals(AlibabaCloudLicenseResult, other.AlibabaCloudLicenseResult)) return false;
        if (!Equals(GoogleCloudLicenseResult, other.GoogleCloudLicenseResult)) return false;
        if (!Equals(AzureFilesLicenseResult, other.AzureFilesLicenseResult)) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Starts at 1 and XORs in only the non-default fields, matching the write rules, so equal
    /// messages hash equally. Because XOR ignores position, the same sub-message value placed in
    /// two different storage fields gives the same hash.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = 1;
        if (ValidationResult != Types.ValidationResult.Valid) hash ^= ValidationResult.GetHashCode();
        if (amazonS3LicenseResult_ != null) hash ^= AmazonS3LicenseResult.GetHashCode();
        if (oneDriveLicenseResult_ != null) hash ^= OneDriveLicenseResult.GetHashCode();
        if (boxLicenseResult_ != null) hash ^= BoxLicenseResult.GetHashCode();
        if (smbLicenseResult_ != null) hash ^= SmbLicenseResult.GetHashCode();
        if (azureBlobLicenseResult_ != null) hash ^= AzureBlobLicenseResult.GetHashCode();
        if (alibabaCloudLicenseResult_ != null) hash ^= AlibabaCloudLicenseResult.GetHashCode();
        if (googleCloudLicenseResult_ != null) hash ^= GoogleCloudLicenseResult.GetHashCode();
        if (azureFilesLicenseResult_ != null) hash ^= AzureFilesLicenseResult.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    /// <summary>
    /// Gives a diagnostic JSON rendering, meant for logs rather than for round-tripping.
    /// </summary>
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    /// <summary>
    /// Hands off to the library's buffer-based writer, which reaches InternalWriteTo below.
    /// </summary>
    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        // Valid is the zero value and is left out. A reader that finds no tag 8 leaves the field
        // at Valid, so both cases decode the same.
        if (ValidationResult != Types.ValidationResult.Valid)
        {
            output.WriteRawTag(8);
            output.WriteEnum((int)ValidationResult);
        }
        // Tags 18 to 74 step by 8 for fields 2 to 9 with wire type 2; for example, (9 << 3) | 2 =
        // 74. Fields are written in number order, and a null field writes nothing.
        WriteResult(ref output, 18, amazonS3LicenseResult_);
        WriteResult(ref output, 26, oneDriveLicenseResult_);
        WriteResult(ref output, 34, boxLicenseResult_);
        WriteResult(ref output, 42, smbLicenseResult_);
        WriteResult(ref output, 50, azureBlobLicenseResult_);
        WriteResult(ref output, 58, alibabaCloudLicenseResult_);
        WriteResult(ref output, 66, googleCloudLicenseResult_);
        WriteResult(ref output, 74, azureFilesLicenseResult_);
        _unknownFields?.WriteTo(ref output);
    }

    /// <summary>
    /// Must count exactly the bytes InternalWriteTo writes, because nested length prefixes are
    /// taken from it. Every tag here fits in one byte because all field numbers are at most 15.
    /// </summary>
    public int CalculateSize()
    {
        int size = 0;
        if (ValidationResult != Types.ValidationResult.Valid)
        {
            // Adds one tag byte plus the varint width of the enum value. Expired (1) costs 2 bytes
            // in total, and ErrorWhileFetchingUsersCount (101) also costs 2, since 101 is below
            // 128.
            size += 1 + CodedOutputStream.ComputeEnumSize((int)ValidationResult);
        }
        size += SizeOf(amazonS3LicenseResult_);
        size += SizeOf(oneDriveLicenseResult_);
        size += SizeOf(boxLicenseResult_);
        size += SizeOf(smbLicenseResult_);
        size += SizeOf(azureBlobLicenseResult_);
        size += SizeOf(alibabaCloudLicenseResult_);
        size += SizeOf(googleCloudLicenseResult_);
        size += SizeOf(azureFilesLicenseResult_);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    /// <summary>
    /// Non-default scalars overwrite, sub-messages merge recursively and unknown fields add up. A
    /// Valid value in other cannot reset a non-Valid value here, because Valid counts as unset.
    /// </summary>
    public void MergeFrom(LicenseValidationResponse other)
    {
        if (other == null) return;
        if (other.ValidationResult != Types.ValidationResult.Valid)
        {
            ValidationResult = other.ValidationResult;
        }
        AmazonS3LicenseResult = Merged(amazonS3LicenseResult_, other.amazonS3LicenseResult_);
        OneDriveLicenseResult = Merged(oneDriveLicenseResult_, other.oneDriveLicenseResult_);
        BoxLicenseResult = Merged(boxLicenseResult_, other.boxLicenseResult_);
        SmbLicenseResult = Merged(smbLicenseResult_, other.smbLicenseResult_);
        AzureBlobLicenseResult = Merged(azureBlobLicenseResult_, other.azureBlobLicenseResult_);
        AlibabaCloudLicenseResult = Merged(alibabaCloudLicenseResult_, other.alibabaCloudLicenseResult_);
        GoogleCloudLicenseResult = Merged(googleCloudLicenseResult_, other.googleCloudLicenseResult_);
        AzureFilesLicenseResult = Merged(azureFilesLicenseResult_, other.azureFilesLicenseResult_);
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Parses bytes on top of the values already held, so calling it on a populated message merges
    /// rather than replaces.
    /// </summary>
    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        // ReadTag returns 0 at the end of the current message or input, which ends the loop.
        while ((tag = input.ReadTag()) != 0)
        {
            switch (tag)
            {
                case 8:
                    // The cast keeps any integer, so an enum value with no named member survives
                    // parsing and is written back unchanged.
                    ValidationResult = (Types.ValidationResult)input.ReadEnum();
                    break;
                case 18:
                    // Passes the current sub-message in, so a field that appears twice in the
                    // input merges into the earlier occurrence instead of replacing it.
                    AmazonS3LicenseResult = ReadResult(ref input, amazonS3LicenseResult_);
                    break;
                case 26:
                    OneDriveLicenseResult = ReadResult(ref input, oneDriveLicenseResult_);
                    break;
                case 34:
                    BoxLicenseResult = ReadResult(ref input, boxLicenseResult_);
                    break;
                case 42:
                    SmbLicenseResult = ReadResult(ref input, smbLicenseResult_);
                    break;
                case 50:
                    AzureBlobLicenseResult = ReadResult(ref input, azureBlobLicenseResult_);
                    break;
                case 58:
                    AlibabaCloudLicenseResult = ReadResult(ref input, alibabaCloudLicenseResult_);
                    break;
                case 66:
                    GoogleCloudLicenseResult = ReadResult(ref input, googleCloudLicenseResult_);
                    break;
                case 74:
                    AzureFilesLicenseResult = ReadResult(ref input, azureFilesLicenseResult_);
                    break;
                default:
                    // Any other tag ends up here and is kept as-is, including a known field number
                    // sent with a different wire type (field 2 as a varint has tag 16, not 18).
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }

    /// <summary>
    /// Shared by all eight storage fields: it skips null, and otherwise writes the one-byte tag and
    /// then the length-prefixed message.
    /// </summary>
    private static void WriteResult(ref WriteContext output, byte tag, Types.StorageLicenseResult result)
    {
        if (result == null) return;
        output.WriteRawTag(tag);
        output.WriteMessage(result);
    }

    /// <summary>
    /// Adds 1 for the tag, while ComputeMessageSize already includes the length prefix. Example: a
    /// result with StorageUsersCount 5, LicensedUsersCount 10 and IsValid true has a 6-byte body
    /// (2+2+2), so this returns 1 + 1 + 6 = 8.
    /// </summary>
    private static int SizeOf(Types.StorageLicenseResult result)
    {
        return result == null ? 0 : 1 + CodedOutputStream.ComputeMessageSize(result);
    }

    /// <summary>
    /// Returns current untouched when incoming is null. Otherwise it merges incoming into current,
    /// creating a new instance first if needed, so the result is never the incoming object itself.
    /// </summary>
    private static Types.StorageLicenseResult Merged(Types.StorageLicenseResult current, Types.StorageLicenseResult incoming)
    {
        if (incoming == null) return current;
        current ??= new Types.StorageLicenseResult();
        current.MergeFrom(incoming);
        return current;
    }

    /// <summary>
    /// Reuses current when present, so repeated occurrences merge; a new instance is made only for
    /// the first occurrence.
    /// </summary>
    private static Types.StorageLicenseResult ReadResult(ref ParseContext input, Types.StorageLicenseResult current)
    {
        current ??= new Types.StorageLicenseResult();
        input.ReadMessage(current);
        return current;
    }

    public static class Types
    {
        /// <summary>
        /// The OriginalName attributes give the schema spellings that JSON formatting and parsing
        /// use instead of the C# member names.
        /// </summary>
        public enum ValidationResult
        {
            [OriginalName("valid")]
            Valid = 0,
            [OriginalName("expired")]
            Expired = 1,
            [OriginalName("notFound")]
            NotFound = 2,
            [OriginalName("userLimitExceeded")]
            UserLimitExceeded = 3,
            [OriginalName("errorWhileFetchingUsersCount")]
            ErrorWhileFetchingUsersCount = 101,
        }

        /// <summary>
        /// A per-storage result holding two 64-bit counts and a flag, following the same
        /// default-omission rules as the enclosing message.
        /// </summary>
        public sealed class StorageLicenseResult : IMessage<StorageLicenseResult>, IEquatable<StorageLicenseResult>, IDeepCloneable<StorageLicenseResult>, IBufferMessage
        {
            private static readonly MessageParser<StorageLicenseResult> _parser = new MessageParser<StorageLicenseResult>(() => new StorageLicenseResult());

            private UnknownFieldSet _unknownFields;

            public const int StorageUsersCountFieldNumber = 1;
            /// <summary>
            /// Int64 fields go on the wire as plain varints, so a negative count costs 10 bytes.
            /// </summary>
            private long storageUsersCount_;
            public const int LicensedUsersCountFieldNumber = 2;
            private long licensedUsersCount_;
            public const int IsValidFieldNumber = 3;
            private bool isValid_;

            public static MessageParser<StorageLicenseResult> Parser => _parser;

            /// <summary>
            /// Its descriptor is the first nested type of the parent's descriptor, so it depends on
            /// the parent's descriptor index.
            /// </summary>
            public static MessageDescriptor Descriptor => LicenseValidationResponse.Descriptor.NestedTypes[0];

            MessageDescriptor IMessage.Descriptor => Descriptor;

            public StorageLicenseResult()
            {
            }

            public StorageLicenseResult(StorageLicenseResult other) : this()
            {
                storageUsersCount_ = other.storageUsersCount_;
                licensedUsersCount_ = other.licensedUsersCount_;
                isValid_ = other.isValid_;
                _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
            }

            public StorageLicenseResult Clone() => new StorageLicenseResult(this);

            public long StorageUsersCount
            {
                get => storageUsersCount_;
                set => storageUsersCount_ = value;
            }

            public long LicensedUsersCount
            {
                get => licensedUsersCount_;
                set => licensedUsersCount_ = value;
            }

            public bool IsValid
            {
                get => isValid_;
                set => isValid_ = value;
            }

            public override bool Equals(object other) => Equals(other as StorageLicenseResult);

            /// <summary>
            /// Checks null and reference identity first, then compares the three values and the
            /// unknown fields.
            /// </summary>
            public bool Equals(StorageLicenseResult other)
            {
                if (other == null) return false;
                if (ReferenceEquals(other, this)) return true;
                if (StorageUsersCount != other.StorageUsersCount) return false;
                if (LicensedUsersCount != other.LicensedUsersCount) return false;
                if (IsValid != other.IsValid) return false;
                return Equals(_unknownFields, other._unknownFields);
            }

            public override int GetHashCode()
            {
                int hash = 1;
                if (StorageUsersCount != 0L) hash ^= StorageUsersCount.GetHashCode();
                if (LicensedUsersCount != 0L) hash ^= LicensedUsersCount.GetHashCode();
                if (IsValid) hash ^= IsValid.GetHashCode();
                if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
                return hash;
            }

            public override string ToString() => JsonFormatter.ToDiagnosticString(this);

            public void WriteTo(CodedOutputStream output)
            {
                output.WriteRawMessage(this);
            }

            void IBufferMessage.InternalWriteTo(ref WriteContext output)
            {
                // Zero counts and a false flag are left out. Tags 8, 16 and 24 are fields 1, 2 and
                // 3 with wire type 0 (varint).
                if (StorageUsersCount != 0L)
                {
                    output.WriteRawTag(8);
                    output.WriteInt64(StorageUsersCount);
                }
                if (LicensedUsersCount != 0L)
                {
                    output.WriteRawTag(16);
                    output.WriteInt64(LicensedUsersCount);
                }
                if (IsValid)
                {
                    output.WriteRawTag(24);
                    output.WriteBool(IsValid);
                }
                _unknownFields?.WriteTo(ref output);
            }

            public int CalculateSize()
            {
                int size = 0;
                // Example: a StorageUsersCount of 300 needs a 2-byte varint, so this adds 3.
                if (StorageUsersCount != 0L) size += 1 + CodedOutputStream.ComputeInt64Size(StorageUsersCount);
                if (LicensedUsersCount != 0L) size += 1 + CodedOutputStream.ComputeInt64Size(LicensedUsersCount);
                // A true flag adds 2 bytes: one for the tag and one for the value.
                if (IsValid) size += 2;
                if (_unknownFields != null) size += _unknownFields.CalculateSize();
                return size;
            }

            /// <summary>
            /// A zero count or a false flag in other never clears a value here; only non-default
            /// values overwrite.
            /// </summary>
            public void MergeFrom(StorageLicenseResult other)
            {
                if (other == null) return;
                if (other.StorageUsersCount != 0L) StorageUsersCount = other.StorageUsersCount;
                if (other.LicensedUsersCount != 0L) LicensedUsersCount = other.LicensedUsersCount;
                if (other.IsValid) IsValid = other.IsValid;
                _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
            }

            public void MergeFrom(CodedInputStream input)
            {
                input.ReadRawMessage(this);
            }

            void IBufferMessage.InternalMergeFrom(ref ParseContext input)
            {
                uint tag;
                while ((tag = input.ReadTag()) != 0)
                {
                    switch (tag)
                    {
                        // When a scalar tag appears more than once, each read overwrites the last,
                        // so the final value in the input wins.
                        case 8:
                            StorageUsersCount = input.ReadInt64();
                            break;
                        case 16:
                            LicensedUsersCount = input.ReadInt64();
                            break;
                        case 24:
                            IsValid = input.ReadBool();
                            break;
                        default:
                            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                            break;
                    }
                }
            }
        }
    }
}
