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
    ObjectLocking,

    // Other names the security checklist service uses for the same eight items.
    HttpsOnly = Https, DisableHttpForS3Bucket = Https,
    AuthenticatedAccess = AuthenticatedAccessToBuckets, AuthenticatedAccessOnly = AuthenticatedAccessToBuckets,
    LeastPrivileges = LeastPrivilege, LeastPrivilegePrinciple = LeastPrivilege, PrincipleOfLeastPrivilege = LeastPrivilege,
    BucketVersioning = BucketVersion, AmazonS3BucketVersion = BucketVersion,
    BucketServerSideEncryption = ServerSideEncryption, AmazonS3BucketServerSideEncryption = ServerSideEncryption,
    BucketReplication = DataReplication,
    BucketLockConfiguration = ObjectLocking, AmazonS3BucketLock = ObjectLocking,
    // The title of a failed item update that returned no item.
    Unknown = ObjectLocking + 1
}
