// Stands in for the Alibaba Cloud OSS SDK's client (Aliyun.OSS.OssClient) over a local folder: the folder named by
// ALIBABA_OSS_ROOT (default ./oss) holds one sub-folder per bucket. Access keys are checked against
// ALIBABA_OSS_ACCESS_KEYS ("id:secret,..."; default local-access-key:local-access-secret), as the service would.
// Presigned links are http links to a loopback server inside the process (PresignedServer), signed with the secret
// (HMAC-SHA1 over key and expiry); OpenPresigned checks them before the server hands out the object's bytes.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Aliyun.OSS;

public class OssClient
{
    private readonly string _root;
    private readonly string _accessKeyId;
    private readonly string _accessKeySecret;

    /// <summary>
    /// The endpoint is only stored in Endpoint. Objects are read and written under the local root
    /// whatever it names, whereas the SDK sends every request to that endpoint.
    /// </summary>
    public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
    {
        Endpoint = endpoint;
        _accessKeyId = accessKeyId;
        _accessKeySecret = accessKeySecret;
        _root = Path.GetFullPath(Environment.GetEnvironmentVariable("ALIBABA_OSS_ROOT") ?? "oss");
    }

    public string Endpoint { get; }

    public bool DoesBucketExist(string bucketName)
    {
        Authenticate();
        return Directory.Exists(BucketPath(bucketName));
    }

    public IEnumerable<Bucket> ListBuckets()
    {
        Authenticate();
        return Directory.Exists(_root) ? Directory.EnumerateDirectories(_root).Select(d => new Bucket(Path.GetFileName(d))).ToList() : [];
    }

    public ObjectListing ListObjects(ListObjectsRequest request)
    {
        Authenticate();
        var bucket = BucketPath(request.BucketName);
        if (!Directory.Exists(bucket))
        {
            throw new OssException("NoSuchBucket", "The specified bucket does not exist.");
        }

        var prefix = request.Prefix ?? string.Empty;
        // An empty sub-folder is its folder marker, the object "folder/".
        var keys = Directory.EnumerateFileSystemEntries(bucket, "*", SearchOption.AllDirectories)
            .Where(f => File.Exists(f) || !Directory.EnumerateFileSystemEntries(f).Any())
            .Select(f => Path.GetRelativePath(bucket, f).Replace('\\', '/') + (File.Exists(f) ? string.Empty : "/"))
            .Where(k => k.StartsWith(prefix, StringComparison.Ordinal) && string.CompareOrdinal(k, request.Marker ?? string.Empty) > 0)
            .Order(StringComparer.Ordinal);
        var listing = new ObjectListing(request.BucketName);
        foreach (var key in keys)
        {
            var cut = string.IsNullOrEmpty(request.Delimiter) ? -1 : key.IndexOf(request.Delimiter, prefix.Length, StringComparison.Ordinal);
            var commonPrefix = cut >= 0 ? key[..(cut + request.Delimiter!.Length)] : null;
            if (commonPrefix is not null && listing.CommonPrefixList.Contains(commonPrefix))
            {
                continue;
            }

            if (listing.ObjectSummaryList.Count + listing.CommonPrefixList.Count >= (request.MaxKeys ?? 100))
            {
                listing.IsTruncated = true;
                break;
            }

            if (commonPrefix is not null)
            {
                listing.CommonPrefixList.Add(commonPrefix);
            }
            else
            {
                var file = new FileInfo(Path.Combine(bucket, key));
                listing.ObjectSummaryList.Add(new OssObjectSummary
                {
                    BucketName = request.BucketName, Key = key, Size = file.Exists ? file.Length : 0, LastModified = file.LastWriteTimeUtc,
                    ETag = Convert.ToHexString(MD5.HashData(file.Exists ? File.ReadAllBytes(file.FullName) : []))
                });
            }

            listing.NextMarker = commonPrefix ?? key;
        }

        return listing;
    }

    public PutObjectResult PutObject(string bucketName, string key, Stream content)
    {
        Authenticate();
        var path = ObjectPath(bucketName, key);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using (var file = File.Create(path))
        {
            content.CopyTo(file);
        }

        return new PutObjectResult { ETag = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(path))) };
    }

    public OssObject GetObject(string bucketName, string key)
    {
        Authenticate();
        var path = ObjectPath(bucketName, key);
        return File.Exists(path)
            ? new OssObject { BucketName = bucketName, Key = key, Content = File.OpenRead(path) }
            : throw new OssException("NoSuchKey", "The specified key does not exist.");
    }

    public DeleteObjectResult DeleteObject(string bucketName, string key)
    {
        Authenticate();
        var path = ObjectPath(bucketName, key);
        if (!key.EndsWith('/'))
        {
            File.Delete(path);
        }
        else if (Directory.Exists(path) && !Directory.EnumerateFileSystemEntries(path).Any())
        {
            // A folder marker: the empty folder that stands for it goes.
            Directory.Delete(path);
        }

        return new DeleteObjectResult();
    }

    public Uri GeneratePresignedUri(string bucketName, string key, DateTime expiration)
    {
        // Unlike the SDK, which signs the link locally without contacting the service, this stub
        // first checks the access key against ALIBABA_OSS_ACCESS_KEYS and throws for an unknown id
        // or wrong secret. It also rejects a bucket name that resolves outside the root, but never
        // checks that the bucket or key exists.
        Authenticate();
        var expires = new DateTimeOffset(expiration.ToUniversalTime()).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
        BucketPath(bucketName);
        var builder = new UriBuilder(new Uri(PresignedServer.BaseUri, $"{Uri.EscapeDataString(bucketName)}/{string.Join('/', key.Split('/').Select(Uri.EscapeDataString))}"))
        {
            Query = $"OSSAccessKeyId={Uri.EscapeDataString(_accessKeyId)}&Expires={expires}&Signature={Uri.EscapeDataString(Sign(_accessKeySecret, bucketName, key, expires))}"
        };
        return builder.Uri;
    }

    /// <summary>
    /// Opens the object a presigned link names when its signature and expiry hold, as the service does for a GET on it.
    /// </summary>
    public static Stream OpenPresigned(Uri uri)
    {
        var query = uri.Query.TrimStart('?').Split('&').Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
        var root = Path.GetFullPath(Environment.GetEnvironmentVariable("ALIBABA_OSS_ROOT") ?? "oss");
        var relative = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/').Split('/', 2);
        var path = Path.GetFullPath(Path.Combine(root, string.Join('/', relative)));
        if (relative.Length != 2 || !path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) ||
            !Keys().TryGetValue(query.GetValueOrDefault("OSSAccessKeyId") ?? string.Empty, out var secret) ||
            Sign(secret, relative[0], relative[1], query.GetValueOrDefault("Expires")) != query.GetValueOrDefault("Signature") ||
            long.Parse(query["Expires"], CultureInfo.InvariantCulture) < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
        {
            throw new OssException("AccessDenied", "Request has expired or the signature does not match.");
        }

        return File.Exists(path) ? File.OpenRead(path) : throw new OssException("NoSuchKey", "The specified key does not exist.");
    }

    private static string Sign(string secret, string bucket, string key, string expires) =>
        Convert.ToBase64String(HMACSHA1.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes($"GET\n\n\n{expires}\n/{bucket}/{key}")));

    private static Dictionary<string, string> Keys() =>
        (Environment.GetEnvironmentVariable("ALIBABA_OSS_ACCESS_KEYS") ?? "local-access-key:local-access-secret")
        .Split(',', StringSplitOptions.RemoveEmptyEntries).Select(k => k.Split(':', 2)).ToDictionary(k => k[0], k => k[1]);

    private void Authenticate()
    {
        if (!Keys().TryGetValue(_accessKeyId ?? string.Empty, out var secret))
        {
            throw new OssException("InvalidAccessKeyId", "The OSS Access Key Id you provided does not exist in our records.");
        }

        if (secret != _accessKeySecret)
        {
            throw new OssException("SignatureDoesNotMatch", "The request signature we calculated does not match the signature you provided.");
        }
    }

    private string ObjectPath(string bucketName, string key)
    {
        var bucket = BucketPath(bucketName);
        if (!Directory.Exists(bucket))
        {
            throw new OssException("NoSuchBucket", "The specified bucket does not exist.");
        }

        var path = Path.GetFullPath(Path.Combine(bucket, key));
        return path.StartsWith(bucket + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? path : throw new OssException("InvalidObjectName", "The specified key is not valid.");
    }

    private string BucketPath(string bucketName)
    {
        var path = Path.GetFullPath(Path.Combine(_root, bucketName));
        return path.StartsWith(_root, StringComparison.Ordinal) ? path : throw new OssException("InvalidBucketName", "The specified bucket is not valid.");
    }
}
