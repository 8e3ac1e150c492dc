/*
 * Base document for stored Terraform scripts holding the file, process type and metadata. The id
 * is an ObjectId in storage and a string in code.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.terraform;

[BsonKnownTypes(typeof(EventBridgeTerraformScript))]
[BsonDiscriminator(RootClass = true)]
public abstract class TerraformScript
{
    [BsonId, BsonRepresentation(BsonType.ObjectId)]
    public string? Id { get; set; }

    public BinaryFile? File { get; init; }

    public TerraformProcessType Type { get; init; }

    public ProcessMetadata? Metadata { get; init; }
}
