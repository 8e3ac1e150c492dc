namespace jalridex.mdcs.models;

public enum SecurityChecklistItemTitle
{
    Https,
    AuthenticatedAccessToBuckets,
    LeastPrivilege,
    BucketVersion,
    ServerSideEncryption,
    BucketAccessLogging,
    DataReplication,
    ObjectLocking
}
