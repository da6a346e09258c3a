// Stands in for a remote QualaRix data-flow worker: the separate service that runs the connectors and
// answers the designer's connection tests through the data-flow hub. This one registers under one
// service id and tests a connector config by trying to reach what it names: a TCP connection to
// its host and port, an HTTP request to its URL, or a look for its local directory or file.
using System.Data.Common;
using System.Net.Sockets;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using QualaRix.DataFlow;

namespace QualaRix.Stubs;

/// <summary>
/// Connects to the hub at <paramref name="hubPath"/> on the address this app listens on, registers
/// as <paramref name="serviceId"/> and answers each TestConnectionRequest with PushTestConnectionResult.
/// </summary>
public sealed class DataFlowWorkerStub(IServer server, IHostApplicationLifetime lifetime, string hubPath, string serviceId) : BackgroundService
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The listening address is known once the app has started.
        var started = new TaskCompletionSource();
        using (lifetime.ApplicationStarted.Register(() => started.TrySetResult()))
        using (stoppingToken.Register(() => started.TrySetCanceled()))
        {
            try { await started.Task; } catch (TaskCanceledException) { return; }
        }
        var address = server.Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault();
        if (address is null) return;
        address = address.Replace("://+", "://localhost").Replace("://*", "://localhost")
            .Replace("://0.0.0.0", "://localhost").Replace("://[::]", "://localhost");

        await using var connection = new HubConnectionBuilder()
            .WithUrl(address.TrimEnd('/') + hubPath)
            .AddJsonProtocol(o =>
            {
                o.PayloadSerializerOptions.Converters.Add(new JsonStringEnumConverter());
                o.PayloadSerializerOptions.Converters.Add(new ConnectorConfigConverter());
            })
            .WithAutomaticReconnect()
            .Build();
        connection.On<string, ConnectorConfig>("TestConnectionRequest", async (callerId, config) =>
        {
            var (success, error) = await TestAsync(config, stoppingToken);
            await connection.InvokeAsync("PushTestConnectionResult", callerId, success, error, stoppingToken);
        });
        connection.Reconnected += _ => connection.InvokeAsync("RegisterService", serviceId, stoppingToken);

        try
        {
            await connection.StartAsync(stoppingToken);
            await connection.InvokeAsync("RegisterService", serviceId, stoppingToken);
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException)
        {
            return; // no hub mapped at that address
        }
        // The connection closes as soon as the app begins to stop, so the server need not wait for it.
        using var stopping = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken, lifetime.ApplicationStopping);
        try { await Task.Delay(System.Threading.Timeout.Infinite, stopping.Token); }
        catch (TaskCanceledException) { }
    }

    /// <summary>Whether the endpoint a config names can be reached, with the reason when not.</summary>
    public static async Task<(bool Success, string? Error)> TestAsync(ConnectorConfig config, CancellationToken ct) => config switch
    {
        EmailConnectorConfig e when !string.IsNullOrEmpty(e.Host) => await TcpAsync(e.Host, e.Port, ct),
        EmailConnectorConfig e => await TcpAsync(e.SmtpHost, e.SmtpPort, ct),
        FtpSftpConnectorConfig f => await TcpAsync(f.Host, f.Port, ct),
        FileConnectorConfig { AccessType: FileAccessType.Local } f =>
            Directory.Exists(f.Path) ? (true, null) : (false, $"Directory not found: {f.Path}"),
        FileConnectorConfig { AccessType: FileAccessType.NetworkShare } f => await TcpAsync(f.NetworkHost, 445, ct),
        FileConnectorConfig f => await TcpAsync(f.SshHost, f.SshPort, ct),
        DatabaseConnectorConfig d => await TestDatabaseAsync(d, ct),
        ApiConnectorConfig a => await HttpAsync(a.BaseUrl.TrimEnd('/') + "/" + a.Endpoint.TrimStart('/'), ct),
        AzureFunctionConnectorConfig f => await HttpAsync(f.FunctionUrl, ct),
        KafkaConnectorConfig k => await TcpAsync(HostPort(k.BrokerList.Split(',')[0], 9092), ct),
        AzureEventHubConnectorConfig h => await TcpAsync(EventHubHost(h.ConnectionString), 5671, ct),
        _ => (false, $"A {config.Type} connector has no endpoint to reach."),
    };

    private static async Task<(bool, string?)> TestDatabaseAsync(DatabaseConnectorConfig d, CancellationToken ct)
    {
        var builder = new DbConnectionStringBuilder();
        try { builder.ConnectionString = d.ConnectionString; }
        catch (ArgumentException ex) { return (false, "Connection string: " + ex.Message); }
        string? Value(params string[] keys) =>
            keys.Select(k => builder.TryGetValue(k, out var v) ? v?.ToString() : null).FirstOrDefault(v => !string.IsNullOrEmpty(v));

        var source = Value("Server", "Host", "Data Source", "Address");
        if (d.Provider == DatabaseProvider.Sqlite)
            return File.Exists(source) ? (true, null) : (false, $"Database file not found: {source}");
        var (host, port) = HostPort(source?.Split('/')[0].Replace(',', ':') ?? "", DatabaseProviderInfo.GetMeta(d.Provider).DefaultPort ?? 0);
        if (int.TryParse(Value("Port"), out var p)) port = p;
        return await TcpAsync(host, port, ct);
    }

    private static (string Host, int Port) HostPort(string text, int defaultPort)
    {
        var i = text.LastIndexOf(':');
        return i > 0 && int.TryParse(text[(i + 1)..], out var port) ? (text[..i].Trim(), port) : (text.Trim(), defaultPort);
    }

    private static string? EventHubHost(string connectionString)
    {
        var endpoint = connectionString.Split(';').FirstOrDefault(p => p.StartsWith("Endpoint=", StringComparison.OrdinalIgnoreCase));
        return endpoint is not null && Uri.TryCreate(endpoint["Endpoint=".Length..], UriKind.Absolute, out var uri) ? uri.Host : null;
    }

    private static Task<(bool, string?)> TcpAsync((string Host, int Port) target, CancellationToken ct) => TcpAsync(target.Host, target.Port, ct);

    private static async Task<(bool, string?)> TcpAsync(string? host, int port, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(host)) return (false, "No host is set.");
        if (port is <= 0 or > 65535) return (false, $"Port {port} is not valid.");
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(Timeout);
        try
        {
            using var client = new TcpClient();
            await client.ConnectAsync(host, port, cts.Token);
            return (true, null);
        }
        catch (OperationCanceledException) { return (false, $"No answer from {host}:{port} within {Timeout.TotalSeconds:0} s."); }
        catch (SocketException ex) { return (false, $"{host}:{port}: {ex.Message}"); }
    }

    private static async Task<(bool, string?)> HttpAsync(string url, CancellationToken ct)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Scheme is not ("http" or "https"))
            return (false, $"Not an http(s) URL: {url}");
        using var http = new HttpClient { Timeout = Timeout };
        try
        {
            using var response = await http.GetAsync(uri, ct);
            return response.IsSuccessStatusCode ? (true, null) : (false, $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { return (false, $"{uri.Host}: {ex.Message}"); }
    }
}
