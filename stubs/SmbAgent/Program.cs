// Stands in for the gRPC share agent (SMB) that sits next to a file server: the SMB discovery worker
// (038) lists folders, reads single objects and tests shares through its Discovery service, and the
// downloader (039) fetches objects through its Downloader service (043's .proto files). Each call
// opens the share named in the request (host, user, secret, share path) on port 445 with SMBLibrary.
// Listens on 127.0.0.1:<port> (first argument, else SMB_AGENT_PORT, else 5051), HTTP/2 without TLS.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using jalridex.mdss.grpc.client;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using SMBLibrary;
using SMBLibrary.Client;
using FileAttributes = SMBLibrary.FileAttributes;

var port = int.Parse(args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("SMB_AGENT_PORT") ?? "5051");
var builder = WebApplication.CreateBuilder();
builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port, l => l.Protocols = HttpProtocols.Http2));
builder.Services.AddGrpc();
var app = builder.Build();
app.MapGrpcService<SmbAgent.DiscoveryService>();
app.MapGrpcService<SmbAgent.DownloaderService>();
app.Run();

namespace SmbAgent
{
    internal sealed class DiscoveryService : ShareDiscovery.ShareDiscoveryBase
    {
        public override async Task ListFolder(ShareListFolderRequest request, IServerStreamWriter<ShareObjectResponse> responseStream, ServerCallContext context)
        {
            using var session = ShareSession.Open(request.Share);
            foreach (var entry in session.List(request.FolderPath))
            {
                var path = ShareSession.Join(request.FolderPath, entry.FileName);
                await responseStream.WriteAsync(ToResponse(path, entry.FileAttributes, entry.EndOfFile, entry.CreationTime, entry.LastWriteTime, entry.LastAccessTime));
            }
        }

        public override Task<ShareObjectResponse> GetObject(ShareObjectRequest request, ServerCallContext context)
        {
            using var session = ShareSession.Open(request.Share);
            var info = session.Information(request.ObjectPath)
                       ?? throw new RpcException(new Status(StatusCode.NotFound, "object not found: " + request.ObjectPath));
            return Task.FromResult(ToResponse(request.ObjectPath, info.FileAttributes, info.EndOfFile, info.CreationTime ?? DateTime.MinValue, info.LastWriteTime ?? DateTime.MinValue, info.LastAccessTime ?? DateTime.MinValue));
        }

        public override Task<ShareTestResponse> TestShare(ShareTestRequest request, ServerCallContext context)
        {
            try
            {
                using var session = ShareSession.Open(request.Share);
                session.List(string.Empty);
                return Task.FromResult(new ShareTestResponse { IsSuccessful = true });
            }
            catch (RpcException e)
            {
                return Task.FromResult(new ShareTestResponse { IsSuccessful = false, ErrorMessage = e.Status.Detail });
            }
        }

        /// <summary>The hash is made from path, size and last write time, so it changes when the file does.</summary>
        private static ShareObjectResponse ToResponse(string path, FileAttributes attributes, long size, DateTime created, DateTime lastWrite, DateTime lastAccess)
        {
            var normalized = path.Replace('\\', '/').Trim('/');
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{normalized}|{size}|{Utc(lastWrite)}")));
            return new ShareObjectResponse
            {
                Name = normalized[(normalized.LastIndexOf('/') + 1)..], Path = normalized, Hash = hash, Size = size,
                IsFolder = attributes.HasFlag(FileAttributes.Directory),
                Created = Utc(created), LastModified = Utc(lastWrite),
                LastAccess = Utc(lastAccess)
            };
        }

        private static Timestamp Utc(DateTime time) => Timestamp.FromDateTime(time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime());
    }

    internal sealed class DownloaderService : Downloader.DownloaderBase
    {
        public override async Task DownloadObject(DownloadRequest request, IServerStreamWriter<DownloadResponse> responseStream, ServerCallContext context)
        {
            try
            {
                using var session = ShareSession.Open(request.Share);
                foreach (var chunk in session.Read(request.ObjectPath))
                {
                    await responseStream.WriteAsync(new DownloadResponse { IsSuccessful = true, ByteBuffer = ByteString.CopyFrom(chunk) });
                }
            }
            catch (RpcException e)
            {
                await responseStream.WriteAsync(new DownloadResponse { IsSuccessful = false, ErrorMessage = e.Status.Detail });
            }
        }
    }

    /// <summary>
    /// One logged-on session on the share of a request. The share path is "share" or
    /// "share/folder" (either separator, optionally led by the host); paths are relative to it.
    /// </summary>
    internal sealed class ShareSession : IDisposable
    {
        private readonly SMB2Client _client;
        private readonly ISMBFileStore _store;
        private readonly string _root;

        private ShareSession(SMB2Client client, ISMBFileStore store, string root)
        {
            _client = client;
            _store = store;
            _root = root;
        }

        public static ShareSession Open(Share share)
        {
            var segments = share.Path.Split('/', '\\').Where(s => s.Length > 0).ToList();
            if (segments.Count > 1 && string.Equals(segments[0], share.Host, StringComparison.OrdinalIgnoreCase))
                segments.RemoveAt(0);
            var client = new SMB2Client();
            var connected = IPAddress.TryParse(share.Host, out var address)
                ? client.Connect(address, SMBTransportType.DirectTCPTransport)
                : client.Connect(share.Host, SMBTransportType.DirectTCPTransport);
            if (!connected)
                throw new RpcException(new Status(StatusCode.Unavailable, "cannot reach SMB server " + share.Host));
            var user = share.User.Split('\\');
            var status = client.Login(user.Length > 1 ? user[0] : string.Empty, user[^1], share.Secret);
            if (status == NTStatus.STATUS_SUCCESS)
            {
                var store = client.TreeConnect(segments.FirstOrDefault() ?? string.Empty, out status);
                if (status == NTStatus.STATUS_SUCCESS)
                    return new ShareSession(client, store, string.Join('\\', segments.Skip(1)));
                client.Logoff();
            }

            client.Disconnect();
            throw new RpcException(new Status(StatusCode.PermissionDenied, $"cannot open share {share.Path} on {share.Host} as {share.User}: {status}"));
        }

        public static string Join(string folder, string name) => string.IsNullOrEmpty(folder.Trim('/', '\\')) ? name : $"{folder.Trim('/', '\\')}/{name}";

        public List<FileDirectoryInformation> List(string folder)
        {
            var handle = Handle(folder, CreateOptions.FILE_DIRECTORY_FILE) ?? throw new RpcException(new Status(StatusCode.NotFound, "folder not found: " + folder));
            try
            {
                var status = _store.QueryDirectory(out var entries, handle, "*", FileInformationClass.FileDirectoryInformation);
                if (status != NTStatus.STATUS_SUCCESS && status != NTStatus.STATUS_NO_MORE_FILES)
                    throw new RpcException(new Status(StatusCode.Internal, $"cannot list {folder}: {status}"));
                return entries.OfType<FileDirectoryInformation>().Where(e => e.FileName is not "." and not "..").ToList();
            }
            finally
            {
                _store.CloseFile(handle);
            }
        }

        public FileNetworkOpenInformation? Information(string path)
        {
            var handle = Handle(path, 0);
            if (handle is null)
                return null;
            try
            {
                return _store.GetFileInformation(out var information, handle, FileInformationClass.FileNetworkOpenInformation) == NTStatus.STATUS_SUCCESS
                    ? (FileNetworkOpenInformation)information
                    : null;
            }
            finally
            {
                _store.CloseFile(handle);
            }
        }

        public IEnumerable<byte[]> Read(string path)
        {
            var handle = Handle(path, CreateOptions.FILE_NON_DIRECTORY_FILE) ?? throw new RpcException(new Status(StatusCode.NotFound, "object not found: " + path));
            try
            {
                for (long offset = 0;;)
                {
                    var status = _store.ReadFile(out var data, handle, offset, (int)_client.MaxReadSize);
                    if (status == NTStatus.STATUS_END_OF_FILE || (status == NTStatus.STATUS_SUCCESS && data.Length == 0))
                        yield break;
                    if (status != NTStatus.STATUS_SUCCESS)
                        throw new RpcException(new Status(StatusCode.Internal, $"cannot read {path}: {status}"));
                    yield return data;
                    offset += data.Length;
                }
            }
            finally
            {
                _store.CloseFile(handle);
            }
        }

        public void Dispose()
        {
            _store.Disconnect();
            _client.Logoff();
            _client.Disconnect();
        }

        private object? Handle(string path, CreateOptions options)
        {
            var relative = string.Join('\\', new[] { _root, path.Replace('/', '\\').Trim('\\') }.Where(s => s.Length > 0));
            var status = _store.CreateFile(out var handle, out _, relative, AccessMask.GENERIC_READ | AccessMask.SYNCHRONIZE, FileAttributes.Normal,
                ShareAccess.Read | ShareAccess.Write | ShareAccess.Delete, CreateDisposition.FILE_OPEN, options | CreateOptions.FILE_SYNCHRONOUS_IO_ALERT, null);
            return status == NTStatus.STATUS_SUCCESS ? handle : null;
        }
    }
}
