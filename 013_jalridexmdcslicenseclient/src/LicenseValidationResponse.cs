/*
 * Holds a license-check reply as a Protocol Buffers message: one status enum plus up to nine
 * optional per-storage results, each a nested StorageLicenseResult carrying two user counts and a
 * validity flag. Parsing enters through Parser or MergeFrom(CodedInputStream), both of which reach
 * InternalMergeFrom. Serialization enters through WriteTo, which reaches InternalWriteTo.
 * CalculateSize must report exactly the bytes InternalWriteTo emits, because an outer writer
 * prefixes each nested result with that size. Fields at their default (Valid, null, 0, false) are
 * left off the wire, skipped when merging and left out of the hash, and unrecognised tags are kept
 * in _unknownFields and written back out.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public sealed partial class LicenseValidationResponse : pb::IMessage<LicenseValidationResponse>
    , pb::IBufferMessage
{
  /// <summary>
  /// A shared, stateless factory. Each parse through it starts from a new instance built by the
  /// parameterless constructor, so OnConstruction runs for parsed messages as well.
  /// </summary>
  private static readonly pb::MessageParser<LicenseValidationResponse> _parser = new pb::MessageParser<LicenseValidationResponse>(() => new LicenseValidationResponse());
  /// <summary>
  /// Holds tags that InternalMergeFrom does not recognise, so they survive a parse and are
  /// serialized again. It stays null until the first unknown tag arrives. Equals, GetHashCode,
  /// CalculateSize and InternalWriteTo all handle the null case.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public static pb::MessageParser<LicenseValidationResponse> Parser { get { return _parser; } }

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public static pbr::MessageDescriptor Descriptor {
  // Looks up this message's schema by position: the fifth entry in LicensingReflection's message
  // types. The index must stay in step with the order of messages in that descriptor, or
  // reflection and JSON formatting would describe the wrong type.
  get { return global::LicensingReflection.Descriptor.MessageTypes[4]; }
}

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
pbr::MessageDescriptor pb::IMessage.Descriptor {
  get { return Descriptor; }
}

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public LicenseValidationResponse() {
  // This is a partial hook with no body here, and the copy constructor chains to this constructor.
  // If another part of the class implements the hook, it runs before any field is copied from the
  // source.
  OnConstruction();
}

partial void OnConstruction();

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public LicenseValidationResponse(LicenseValidationResponse other) : this() {
  // The enum is a value and is copied directly. Each nested result below is deep-copied with
  // Clone, so changing the copy's nested counts leaves the source untouched. A null nested result
  // stays null rather than becoming an empty one, which keeps it absent on the wire.
  validationResult_ = other.validationResult_;
  amazonS3LicenseResult_ = other.amazonS3LicenseResult_ != null ? other.amazonS3LicenseResult_.Clone() : null;
  oneDriveLicenseResult_ = other.oneDriveLicenseResult_ != null ? other.oneDriveLicenseResult_.Clone() : null;
  boxLicenseResult_ = other.boxLicenseResult_ != null ? other.boxLicenseResult_.Clone() : null;
  smbLicenseResult_ = other.smbLicenseResult_ != null ? other.smbLicenseResult_.Clone() : null;
  azureBlobLicenseResult_ = other.azureBlobLicenseResult_ != null ? other.azureBlobLicenseResult_.Clone() : null;
  alibabaCloudLicenseResult_ = other.alibabaCloudLicenseResult_ != null ? other.alibabaCloudLicenseResult_.Clone() : null;
  googleCloudLicenseResult_ = other.googleCloudLicenseResult_ != null ? other.googleCloudLicenseResult_.Clone() : null;
  azureFilesLicenseResult_ = other.azureFilesLicenseResult_ != null ? other.azureFilesLicenseResult_.Clone() : null;
  // Unknown fields are cloned too, so a copy re-serializes the same unrecognised bytes as its
  // source.
  _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
}

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public LicenseValidationResponse Clone() {
  // Deep copy through the copy constructor, so the returned message shares no nested result object
  // with this one.
  return new LicenseValidationResponse(this);
}

/// <summary>Field number for the "validationResult" field.</summary>
public const int ValidationResultFieldNumber = 1;
/// <summary>
/// Starts at Valid, the zero value. Because zero is the default it is never written, so a reply
/// saying Valid carries no bytes for this field, and a reader that finds none reports Valid.
/// </summary>
private global::LicenseValidationResponse.Types.ValidationResult validationResult_ = global::LicenseValidationResponse.Types.ValidationResult.Valid;
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public global::LicenseValidationResponse.Types.ValidationResult ValidationResult {
  get { return validationResult_; }
  set {
    validationResult_ = value;
  }
}

/// <summary>Field number for the "amazonS3LicenseResult" field.</summary>
public const int AmazonS3LicenseResultFieldNumber = 2;
/// <summary>
/// Null means the reply has no result for this storage kind. The setter stores the given object by
/// reference without copying, so later changes to that object show through here. The same holds for
/// the eight result fields below.
/// </summary>
private global::LicenseValidationResponse.Types.StorageLicenseResult amazonS3LicenseResult_;
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public global::LicenseValidationResponse.Types.StorageLicenseResult AmazonS3LicenseResult {
  get { return amazonS3LicenseResult_; }
  set {
    amazonS3LicenseResult_ = value;
  }
}

/// <summary>Field number for the "oneDriveLicenseResult" field.</summary>
public const int OneDriveLicenseResultFieldNumber = 3;
private global::LicenseValidationResponse.Types.StorageLicenseResult oneDriveLicenseResult_;
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public global::LicenseValidationResponse.Types.StorageLicenseResult OneDriveLicenseResult {
  get { return oneDriveLicenseResult_; }
  set {
    oneDriveLicenseResult_ = value;
  }
}

/// <summary>Field number for the "boxLicenseResult" field.</summary>
public const int BoxLicenseResultFieldNumber = 4;
private global::LicenseValidationResponse.Types.StorageLicenseResult boxLicenseResult_;
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public global::LicenseValidationResponse.Types.StorageLicenseResult BoxLicenseResult {
  get { return boxLicenseResult_; }
  set {
    boxLicenseResult_ = value;
  }
}

/// <summary>Field number for the "smbLicenseResult" field.</summary>
public const int SmbLicenseResultFieldNumber = 5;
private global::LicenseValidationResponse.Types.StorageLicenseResult smbLicenseResult_;
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public global::LicenseValidationResponse.Types.StorageLicenseResult SmbLicenseResult {
  get { return smbLicenseResult_; }
  set {
    smbLicenseResult_ = value;
  }
}

/// <summary>Field number for the "azureBlobLicenseResult" field.</summary>
public const int AzureBlobLicenseResultFieldNumber = 6;
private global::LicenseValidationResponse.Types.StorageLicenseResult azureBlobLicenseResult_;
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public global::LicenseValidationResponse.Types.StorageLicenseResult AzureBlobLicenseResult {
  get { return azureBlobLicenseResult_; }
  set {
    azureBlobLicenseResult_ = value;
  }
}

/// <summary>Field number for the "alibabaCloudLicenseResult" field.</summary>
public const int AlibabaCloudLicenseResultFieldNumber = 7;
private global::LicenseValidationResponse.Types.StorageLicenseResult alibabaCloudLicenseResult_;
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public global::LicenseValidationResponse.Types.StorageLicenseResult AlibabaCloudLicenseResult {
  get { return alibabaCloudLicenseResult_; }
  set {
    alibabaCloudLicenseResult_ = value;
  }
}

/// <summary>Field number for the "googleCloudLicenseResult" field.</summary>
public const int GoogleCloudLicenseResultFieldNumber = 8;
private global::LicenseValidationResponse.Types.StorageLicenseResult googleCloudLicenseResult_;
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public global::LicenseValidationResponse.Types.StorageLicenseResult GoogleCloudLicenseResult {
  get { return googleCloudLicenseResult_; }
  set {
    googleCloudLicenseResult_ = value;
  }
}

/// <summary>Field number for the "azureFilesLicenseResult" field.</summary>
public const int AzureFilesLicenseResultFieldNumber = 9;
private global::LicenseValidationResponse.Types.StorageLicenseResult azureFilesLicenseResult_;
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public global::LicenseValidationResponse.Types.StorageLicenseResult AzureFilesLicenseResult {
  get { return azureFilesLicenseResult_; }
  set {
    azureFilesLicenseResult_ = value;
  }
}

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public override bool Equals(object other) {
  // Any object that is not a LicenseValidationResponse, including null, becomes null through 'as'
  // and so compares unequal.
  return Equals(other as LicenseValidationResponse);
}

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public bool Equals(LicenseValidationResponse other) {
  // A null argument is unequal. The same reference is equal without checking any field.
  if (ReferenceEquals(other, null)) {
    return false;
  }
  if (ReferenceEquals(other, this)) {
    return true;
  }
  // The status is compared first, so a differing status returns before any nested result is
  // inspected.
  if (ValidationResult != other.ValidationResult) return false;
  // object.Equals treats two nulls as equal and a null against a non-null as unequal. Otherwise it
  // defers to StorageLicenseResult.Equals, so two separately built results with the same counts
  // and flag match.
  if (!object.Equals(AmazonS3LicenseResult, other.AmazonS3LicenseResult)) return false;
  if (!object.Equals(OneDriveLicenseResult, other.OneDriveLicenseResult)) return false;
  if (!object.Equals(BoxLicenseResult, other.BoxLicenseResult)) return false;
  if (!object.Equals(SmbLicenseResult, other.SmbLicenseResult)) return false;
  if (!object.Equals(AzureBlobLicenseResult, other.AzureBlobLicenseResult)) return false;
  if (!object.Equals(AlibabaCloudLicenseResult, other.AlibabaCloudLicenseResult)) return false;
  if (!object.Equals(GoogleCloudLicenseResult, other.GoogleCloudLicenseResult)) return false;
  if (!object.Equals(AzureFilesLicenseResult, other.AzureFilesLicenseResult)) return false;
  // Unrecognised fields count as well: two replies that agree on every known field but carried
  // different unknown tags are unequal.
  return Equals(_unknownFields, other._unknownFields);
}

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public override int GetHashCode() {
  // Starting from 1, each non-default field is folded in with XOR. Fields at their default add
  // nothing, so messages that Equals calls equal also hash alike.
  int hash = 1;
  if (ValidationResult != global::LicenseValidationResponse.Types.ValidationResult.Valid) hash ^= ValidationResult.GetHashCode();
  if (amazonS3LicenseResult_ != null) hash ^= AmazonS3LicenseResult.GetHashCode();
  if (oneDriveLicenseResult_ != null) hash ^= OneDriveLicenseResult.GetHashCode();
  if (boxLicenseResult_ != null) hash ^= BoxLicenseResult.GetHashCode();
  if (smbLicenseResult_ != null) hash ^= SmbLicenseResult.GetHashCode();
  if (azureBlobLicenseResult_ != null) hash ^= AzureBlobLicenseResult.GetHashCode();
  if (alibabaCloudLicenseResult_ != null) hash ^= AlibabaCloudLicenseResult.GetHashCode();
  if (googleCloudLicenseResult_ != null) hash ^= GoogleCloudLicenseResult.GetHashCode();
  if (azureFilesLicenseResult_ != null) hash ^= AzureFilesLicenseResult.GetHashCode();
  if (_unknownFields != null) {
    hash ^= _unknownFields.GetHashCode();
  }
  return hash;
}

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public override string ToString() {
  // Produces JSON text through the library's diagnostic formatter, for logging and debugging.
  return pb::JsonFormatter.ToDiagnosticString(this);
}

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public void WriteTo(pb::CodedOutputStream output) {
  // Hands this message to the stream, which calls back into InternalWriteTo below. That method is
  // an explicit interface member, so it is reached through this path rather than called by name.
  output.WriteRawMessage(this);
}

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
  // Fields are written in ascending field-number order. The status is skipped when it is Valid, so
  // a default reply writes nothing for it.
  if (ValidationResult != global::LicenseValidationResponse.Types.ValidationResult.Valid) {
    // A tag byte is the field number shifted left three bits, ORed with the wire type. Field 1
    // with varint type 0 gives 1<<3|0 = 8. Every tag in this message is below 128, so each fits in
    // one byte.
    output.WriteRawTag(8);
    output.WriteEnum((int) ValidationResult);
  }
  // A null result is omitted entirely. An empty but non-null result is still written as its tag
  // plus a zero length, so a reader sees it as present.
  if (amazonS3LicenseResult_ != null) {
    // Field 2 is written as a length-delimited message (wire type 2): 2<<3|2 = 18. The same rule
    // gives 26, 34, 42, 50, 58, 66 and 74 for fields 3 to 9. WriteMessage writes the nested size
    // first, then the nested bytes.
    output.WriteRawTag(18);
    output.WriteMessage(AmazonS3LicenseResult);
  }
  if (oneDriveLicenseResult_ != null) {
    output.WriteRawTag(26);
    output.WriteMessage(OneDriveLicenseResult);
  }
  if (boxLicenseResult_ != null) {
    output.WriteRawTag(34);
    output.WriteMessage(BoxLicenseResult);
  }
  if (smbLicenseResult_ != null) {
    output.WriteRawTag(42);
    output.WriteMessage(SmbLicenseResult);
  }
  if (azureBlobLicenseResult_ != null) {
    output.WriteRawTag(50);
    output.WriteMessage(AzureBlobLicenseResult);
  }
  if (alibabaCloudLicenseResult_ != null) {
    output.WriteRawTag(58);
    output.WriteMessage(AlibabaCloudLicenseResult);
  }
  if (googleCloudLicenseResult_ != null) {
    output.WriteRawTag(66);
    output.WriteMessage(GoogleCloudLicenseResult);
  }
  if (azureFilesLicenseResult_ != null) {
    output.WriteRawTag(74);
    output.WriteMessage(AzureFilesLicenseResult);
  }
  // Unknown fields go last, after all known ones, whatever position they had in the input.
  if (_unknownFields != null) {
    _unknownFields.WriteTo(ref output);
  }
}

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public int CalculateSize() {
  // Must count exactly the bytes InternalWriteTo emits, field for field, under the same skip
  // conditions. An outer writer uses this number as the length prefix, so any mismatch corrupts
  // the bytes that follow.
  int size = 0;
  if (ValidationResult != global::LicenseValidationResponse.Types.ValidationResult.Valid) {
    // One byte for the tag plus the varint size of the enum's integer value. Expired (1) costs 1 +
    // 1 = 2 bytes. ErrorWhileFetchingUsersCount (101) is below 128, so it also fits one varint
    // byte and costs 2.
    size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) ValidationResult);
  }
  if (amazonS3LicenseResult_ != null) {
    // ComputeMessageSize covers both the nested length prefix and the nested body. An empty nested
    // result therefore costs 1 + 1 = 2 bytes: its tag and a zero length.
    size += 1 + pb::CodedOutputStream.ComputeMessageSize(AmazonS3LicenseResult);
  }
  if (oneDriveLicenseResult_ != null) {
    size += 1 + pb::CodedOutputStream.ComputeMessageSize(OneDriveLicenseResult);
  }
  if (boxLicenseResult_ != null) {
    size += 1 + pb::CodedOutputStream.ComputeMessageSize(BoxLicenseResult);
  }
  if (smbLicenseResult_ != null) {
    size += 1 + pb::CodedOutputStream.ComputeMessageSize(SmbLicenseResult);
  }
  if (azureBlobLicenseResult_ != null) {
    size += 1 + pb::CodedOutputStream.ComputeMessageSize(AzureBlobLicenseResult);
  }
  if (alibabaCloudLicenseResult_ != null) {
    size += 1 + pb::CodedOutputStream.ComputeMessageSize(AlibabaCloudLicenseResult);
  }
  if (googleCloudLicenseResult_ != null) {
    size += 1 + pb::CodedOutputStream.ComputeMessageSize(GoogleCloudLicenseResult);
  }
  if (azureFilesLicenseResult_ != null) {
    size += 1 + pb::CodedOutputStream.ComputeMessageSize(AzureFilesLicenseResult);
  }
  if (_unknownFields != null) {
    size += _unknownFields.CalculateSize();
  }
  return size;
}

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public void MergeFrom(LicenseValidationResponse other) {
  // Merging null changes nothing.
  if (other == null) {
    return;
  }
  // Only a non-default status overwrites this one. Merging a reply that says Valid into one that
  // says Expired leaves Expired, so merging can never reset the status to Valid.
  if (other.ValidationResult != global::LicenseValidationResponse.Types.ValidationResult.Valid) {
    ValidationResult = other.ValidationResult;
  }
  // Nested results are merged recursively rather than replaced. A missing local result is first
  // created empty; then the other side's non-default counts and flag are copied over. Local values
  // that the other side leaves at zero or false are kept.
  if (other.amazonS3LicenseResult_ != null) {
    if (amazonS3LicenseResult_ == null) {
      AmazonS3LicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
    }
    // The other message's nested object is only read, never stored, so the two messages share no
    // nested instance after the merge.
    AmazonS3LicenseResult.MergeFrom(other.AmazonS3LicenseResult);
  }
  if (other.oneDriveLicenseResult_ != null) {
    if (oneDriveLicenseResult_ == null) {
      OneDriveLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
    }
    OneDriveLicenseResult.MergeFrom(other.OneDriveLicenseResult);
  }
  if (other.boxLicenseResult_ != null) {
    if (boxLicenseResult_ == null) {
      BoxLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
    }
    BoxLicenseResult.MergeFrom(other.BoxLicenseResult);
  }
  if (other.smbLicenseResult_ != null) {
    if (smbLicenseResult_ == null) {
      SmbLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
    }
    SmbLicenseResult.MergeFrom(other.SmbLicenseResult);
  }
  if (other.azureBlobLicenseResult_ != null) {
    if (azureBlobLicenseResult_ == null) {
      AzureBlobLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
    }
    AzureBlobLicenseResult.MergeFrom(other.AzureBlobLicenseResult);
  }
  if (other.alibabaCloudLicenseResult_ != null) {
    if (alibabaCloudLicenseResult_ == null) {
      AlibabaCloudLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
    }
    AlibabaCloudLicenseResult.MergeFrom(other.AlibabaCloudLicenseResult);
  }
  if (other.googleCloudLicenseResult_ != null) {
    if (googleCloudLicenseResult_ == null) {
      GoogleCloudLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
    }
    GoogleCloudLicenseResult.MergeFrom(other.GoogleCloudLicenseResult);
  }
  if (other.azureFilesLicenseResult_ != null) {
    if (azureFilesLicenseResult_ == null) {
      AzureFilesLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
    }
    AzureFilesLicenseResult.MergeFrom(other.AzureFilesLicenseResult);
  }
  // Unknown fields from both sides are combined rather than one replacing the other.
  _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
}

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public void MergeFrom(pb::CodedInputStream input) {
  // Reads from the stream into this existing instance, so fields already set are merged with
  // rather than cleared. For a clean parse, use Parser or a fresh instance.
  input.ReadRawMessage(this);
}

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
  uint tag;
  // ReadTag returns 0 at the end of the input, or at the current nested message's length limit,
  // and that ends the loop.
  while ((tag = input.ReadTag()) != 0) {
  switch(tag) {
      // Any tag not listed below is stored in _unknownFields instead of failing. This includes a
      // known field number sent with an unexpected wire type, e.g. field 1 as length-delimited
      // gives tag 10.
      default:
        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
        break;
      // Field 1 as a varint. The cast accepts any integer, so a number that is not an enum member
      // is kept as is and written back by InternalWriteTo. A repeated tag 8 overwrites the earlier
      // value, so the last occurrence wins.
      case 8: {
        ValidationResult = (global::LicenseValidationResponse.Types.ValidationResult) input.ReadEnum();
        break;
      }
      case 18: {
        // Field 2, length-delimited. If the tag appears more than once, later occurrences merge
        // into the same nested object instead of replacing it, consistent with MergeFrom. Cases 26
        // to 74 follow the same pattern for fields 3 to 9.
        if (amazonS3LicenseResult_ == null) {
          AmazonS3LicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
        }
        // ReadMessage reads the length prefix and limits reading to that many bytes. It then fills
        // the nested object through the nested type's own InternalMergeFrom.
        input.ReadMessage(AmazonS3LicenseResult);
        break;
      }
      case 26: {
        if (oneDriveLicenseResult_ == null) {
          OneDriveLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
        }
        input.ReadMessage(OneDriveLicenseResult);
        break;
      }
      case 34: {
        if (boxLicenseResult_ == null) {
          BoxLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
        }
        input.ReadMessage(BoxLicenseResult);
        break;
      }
      case 42: {
        if (smbLicenseResult_ == null) {
          SmbLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
        }
        input.ReadMessage(SmbLicenseResult);
        break;
      }
      case 50: {
        if (azureBlobLicenseResult_ == null) {
          AzureBlobLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
        }
        input.ReadMessage(AzureBlobLicenseResult);
        break;
      }
      case 58: {
        if (alibabaCloudLicenseResult_ == null) {
          AlibabaCloudLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
        }
        input.ReadMessage(AlibabaCloudLicenseResult);
        break;
      }
      case 66: {
        if (googleCloudLicenseResult_ == null) {
          GoogleCloudLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
        }
        input.ReadMessage(GoogleCloudLicenseResult);
        break;
      }
      case 74: {
        if (azureFilesLicenseResult_ == null) {
          AzureFilesLicenseResult = new global::LicenseValidationResponse.Types.StorageLicenseResult();
        }
        input.ReadMessage(AzureFilesLicenseResult);
        break;
      }
    }
  }
}

#region Nested types
/// <summary>Container for nested types declared in the LicenseValidationResponse message type.</summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public static partial class Types {
  /// <summary>
  /// The overall outcome of the check. Valid is 0 and therefore the default, which is what a
  /// missing field decodes to. The numbers are part of the wire format, so renumbering any member
  /// changes how existing bytes are read.
  /// </summary>
  public enum ValidationResult {
    [pbr::OriginalName("valid")] Valid = 0,
    [pbr::OriginalName("expired")] Expired = 1,
    [pbr::OriginalName("notFound")] NotFound = 2,
    [pbr::OriginalName("userLimitExceeded")] UserLimitExceeded = 3,
    /// <summary>
    /// Numbered apart from the others, but 101 still encodes as a single varint byte.
    /// </summary>
    [pbr::OriginalName("errorWhileFetchingUsersCount")] ErrorWhileFetchingUsersCount = 101,
  }

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGenerated]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public sealed partial class StorageLicenseResult : pb::IMessage<StorageLicenseResult>
    , pb::IBufferMessage
{
  /// <summary>
  /// Same parser arrangement as the outer message: each parse starts from a new
  /// StorageLicenseResult.
  /// </summary>
  private static readonly pb::MessageParser<StorageLicenseResult> _parser = new pb::MessageParser<StorageLicenseResult>(() => new StorageLicenseResult());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<StorageLicenseResult> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // This nested type's schema is the first nested type in the outer message's descriptor. The
    // index must match the order of nested declarations there.
    get { return global::LicenseValidationResponse.Descriptor.NestedTypes[0]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public StorageLicenseResult() {
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public StorageLicenseResult(StorageLicenseResult other) : this() {
    // All three fields are plain values, so assigning them is already a full copy; only the
    // unknown fields need cloning.
    storageUsersCount_ = other.storageUsersCount_;
    licensedUsersCount_ = other.licensedUsersCount_;
    isValid_ = other.isValid_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public StorageLicenseResult Clone() {
    return new StorageLicenseResult(this);
  }

  /// <summary>Field number for the "storageUsersCount" field.</summary>
  public const int StorageUsersCountFieldNumber = 1;
  /// <summary>
  /// A signed 64-bit count whose default, 0, is not written. The int64 encoding makes any negative
  /// value a ten-byte varint.
  /// </summary>
  private long storageUsersCount_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long StorageUsersCount {
    get { return storageUsersCount_; }
    set {
      storageUsersCount_ = value;
    }
  }

  /// <summary>Field number for the "licensedUsersCount" field.</summary>
  public const int LicensedUsersCountFieldNumber = 2;
  /// <summary>
  /// Follows the same encoding and default rules as StorageUsersCount, on field 2.
  /// </summary>
  private long licensedUsersCount_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long LicensedUsersCount {
    get { return licensedUsersCount_; }
    set {
      licensedUsersCount_ = value;
    }
  }

  /// <summary>Field number for the "isValid" field.</summary>
  public const int IsValidFieldNumber = 3;
  /// <summary>
  /// False is the default and is not written, so the field only appears on the wire when it is
  /// true.
  /// </summary>
  private bool isValid_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool IsValid {
    get { return isValid_; }
    set {
      isValid_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as StorageLicenseResult);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(StorageLicenseResult other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Plain value comparisons. Two distinct objects with equal counts, flag and unknown fields are
    // equal.
    if (StorageUsersCount != other.StorageUsersCount) return false;
    if (LicensedUsersCount != other.LicensedUsersCount) return false;
    if (IsValid != other.IsValid) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    // Each non-default field is XORed into a start of 1. A result with both counts 0, IsValid
    // false and no unknown fields hashes to 1.
    if (StorageUsersCount != 0L) hash ^= StorageUsersCount.GetHashCode();
    if (LicensedUsersCount != 0L) hash ^= LicensedUsersCount.GetHashCode();
    if (IsValid != false) hash ^= IsValid.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Written in field order with the same skip-if-default rule as the outer message.
    if (StorageUsersCount != 0L) {
      // Field 1 as a varint: 1<<3|0 = 8; the same rule gives 16 for field 2 and 24 for field 3.
      // WriteInt64 emits a varint, so 300 becomes the two bytes 0xAC 0x02.
      output.WriteRawTag(8);
      output.WriteInt64(StorageUsersCount);
    }
    if (LicensedUsersCount != 0L) {
      output.WriteRawTag(16);
      output.WriteInt64(LicensedUsersCount);
    }
    if (IsValid != false) {
      output.WriteRawTag(24);
      output.WriteBool(IsValid);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (StorageUsersCount != 0L) {
      // One tag byte plus the varint length of the value. A count of 300 needs 2 bytes, for 3 in
      // total; a negative count needs 10, for 11.
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(StorageUsersCount);
    }
    if (LicensedUsersCount != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(LicensedUsersCount);
    }
    if (IsValid != false) {
      // One tag byte plus one byte for the bool's varint, which is 1 whenever it is written.
      size += 1 + 1;
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(StorageLicenseResult other) {
    if (other == null) {
      return;
    }
    // Non-default values from the other side win, while zero counts and a false flag are ignored.
    // Merging therefore cannot lower a count to 0 or clear IsValid.
    if (other.StorageUsersCount != 0L) {
      StorageUsersCount = other.StorageUsersCount;
    }
    if (other.LicensedUsersCount != 0L) {
      LicensedUsersCount = other.LicensedUsersCount;
    }
    if (other.IsValid != false) {
      IsValid = other.IsValid;
    }
    // Unknown fields from both results are combined, as in the outer MergeFrom.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // Loops until ReadTag returns 0 at the end of this message's bytes. When the result is nested,
    // that end is the length limit set by the outer ReadMessage.
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
      default:
        // Unknown tags are kept rather than rejected, including fields 1 to 3 sent with another
        // wire type.
        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
        break;
      case 8: {
        // A repeated tag overwrites the earlier value, so the last value read wins; the same holds
        // for cases 16 and 24.
        StorageUsersCount = input.ReadInt64();
        break;
      }
      case 16: {
        LicensedUsersCount = input.ReadInt64();
        break;
      }
      case 24: {
        IsValid = input.ReadBool();
        break;
      }
    }
    }
  }

}

}
#endregion

}

#endregion

#endregion Designer generated code
