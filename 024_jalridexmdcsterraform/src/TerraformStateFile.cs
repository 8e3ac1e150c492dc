/*
 * Stored Terraform state document holding a binary payload. The id is an ObjectId in storage and a
 * string in code.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.terraform;

public class TerraformStateFile
{
    [BsonId, BsonRepresentation(BsonType.ObjectId)]
    public string? Id { get; set; }

    public BinaryFile? BinaryFile { get; init; }
}
