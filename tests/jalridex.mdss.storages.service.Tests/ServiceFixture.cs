using System.Diagnostics;
using System.Text.Json;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Npgsql;
using Xunit;

namespace jalridex.mdss.storages.service.Tests;

/// <summary>
/// Starts the storages service (its own Program and registrations) against the local servers
/// (.ci/servers.sh) and talks to it over RabbitMQ. It also answers the SMB credential check that a
/// protocol worker would answer, returning the credentials it was sent. It runs on a fresh database and its own
/// virtual host (v060), so accounts and messages that other runs and test projects left (encrypted under another
/// pass-phrase, or a re-encryption command of the dispatcher's tests) don't reach it. The bus is never disposed:
/// closing its connection ends the process by design.
/// </summary>
public sealed class ServiceFixture : IAsyncLifetime
{
    private static readonly EventBusFactory Factory = new();
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private readonly string _database = "mdss_storages_test_" + Guid.NewGuid().ToString("N");
    private string _server = null!;
    private Process? _service;

    public EventBus Bus { get; private set; } = null!;
    public UserInfo User { get; } = new() { UserId = "test", UserName = "test" };

    public async Task InitializeAsync()
    {
        Default("POSTGRESQL_URL", "Host=127.0.0.1;Port=5432;Database=mdss;Username=postgres;Password=postgres");
        _server = Environment.GetEnvironmentVariable("POSTGRESQL_URL")!;
        await Admin($"CREATE DATABASE \"{_database}\"");
        Environment.SetEnvironmentVariable("POSTGRESQL_URL", new NpgsqlConnectionStringBuilder(_server) { Database = _database }.ToString());
        Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v060");
        Default("MDSS_AES_PASSPHRASE", Guid.NewGuid().ToString("N"));
        var dir = AppContext.BaseDirectory;
        _service = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(dir, "jalridex.mdss.storages.service.dll")])
            { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true })!;
        var log = new StreamWriter(Path.Combine(Path.GetTempPath(), "storages-service-tests.log")) { AutoFlush = true };
        _service.OutputDataReceived += (_, e) => { lock (log) log.WriteLine(e.Data); };
        _service.ErrorDataReceived += (_, e) => { lock (log) log.WriteLine(e.Data); };
        _service.BeginOutputReadLine();
        _service.BeginErrorReadLine();

        Bus = await Factory.CreateEventBus(new EventBusConfig());
        await Bus.SubscribeRpc<ValidateCredentialsEvent, ValidateCredentialsRpcResponse>(
            StoragesEvents.GetDirectEventBusOptions("validate_credentials_request_Smb_queue", "storages_specific_storage", "validate_credentials_request_Smb"),
            (e, _) => Task.FromResult(new ValidateCredentialsRpcResponse { Result = RpcResponse.ResultType.Success, Credentials = e.Credentials }));

        for (var attempt = 0; ; attempt++)
        {
            try
            {
                var count = await Bus.PublishRpc<GroupDbQueryEvent, GroupDbQueryRpcResponse>(
                    new GroupDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.CountAll }, GroupsEvents.GetOptions(GroupsEvents.GroupDbQueryEvent)).WaitAsync(TimeSpan.FromSeconds(5));
                if (count.Result == RpcResponse.ResultType.Success) return;
            }
            catch (TimeoutException) when (attempt < 30 && !_service.HasExited)
            {
            }
        }
    }

    public Task<TResponse> Rpc<TMessage, TResponse>(TMessage message, EventBusOptions options)
        where TMessage : EventBusInternalMessage where TResponse : RpcResponse, new() =>
        Bus.PublishRpc<TMessage, TResponse>(message, options).WaitAsync(Wait);

    public async Task<GroupDto> AddGroup(string name)
    {
        var added = await Rpc<AddGroupEvent, AddGroupRpcResponse>(
            new AddGroupEvent { TenantId = null, UserInfo = User, GroupInformation = new GroupInformation { Name = name, Description = "d", StorageIds = [] } },
            GroupsEvents.GetOptions(GroupsEvents.AddGroupEvent));
        Assert.Equal(RpcResponse.ResultType.Success, added.Result);
        return added.Group!;
    }

    public async Task<string> AddAccount(string groupId, string secret)
    {
        var added = await Rpc<AddAccountEvent, AddAccountRpcResponse>(new AddAccountEvent
        {
            TenantId = null,
            UserInfo = User,
            AccountInformation = new AccountInformation
            {
                Name = $"account-{Guid.NewGuid():N}", Description = "d", Credentials = secret, ProtocolType = ProtocolType.Smb,
                VendorType = VendorType.SmbCompatible, AutoDiscovery = false, GroupId = groupId
            }
        }, AccountsEvents.GetOptions(AccountsEvents.AddAccountEvent));
        Assert.Equal(RpcResponse.ResultType.Success, added.Result);
        return added.Account!.Id;
    }

    public static JsonElement Json(object value) => JsonSerializer.SerializeToElement(value);

    private static void Default(string name, string value)
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)))
            Environment.SetEnvironmentVariable(name, value);
    }

    public async Task DisposeAsync()
    {
        _service?.Kill(entireProcessTree: true);
        NpgsqlConnection.ClearAllPools();
        await Admin($"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)");
    }

    private async Task Admin(string sql)
    {
        await using var connection = new NpgsqlConnection(_server);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }
}
