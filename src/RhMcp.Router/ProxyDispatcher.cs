/*
 * Keeps a map from slot IDs to a started Rhino process and an MCP client connected to its plug-in
 * over streamable HTTP on a loopback port, and forwards each tool call to one slot, returning the
 * joined text of the result. A call with no slot goes to the last used slot if its Rhino still
 * runs, else to any running slot, else to a newly spawned one. That choice is made under a
 * one-permit semaphore, so concurrent slot-less calls share one spawn instead of each starting a
 * Rhino. Disposal closes every client and kills every Rhino's process tree.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;

namespace RhMcp.Router;

/// <summary>Routes each tool call to the Rhino in its slot: one Rhino process that the router started, with an MCP client on its RhMcp plug-in.</summary>
public sealed class ProxyDispatcher : IAsyncDisposable
{
    /// <summary>
    /// SpawnSlotAsync retries every 250 ms until this runs out, so at most about 480 connection
    /// attempts are made before the Rhino is killed.
    /// </summary>
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromMinutes(2);

    private sealed record Slot(Process Rhino, McpClient Client);

    private readonly ConcurrentDictionary<string, Slot> _slots = new();
    private readonly SemaphoreSlim _spawnLock = new(1, 1);
    private readonly string _rhinoPath;
    private readonly ILoggerFactory _loggerFactory;
    /// <summary>
    /// Read and written by concurrent calls outside the semaphore; volatile makes each write
    /// visible to the next reader.
    /// </summary>
    private volatile string? _lastSlot;

    public ProxyDispatcher(IConfiguration configuration, ILoggerFactory loggerFactory) =>
        (_rhinoPath, _loggerFactory) = (configuration["RHINO_PATH"] ?? @"C:\Program Files\Rhino 8\System\Rhino.exe", loggerFactory);

    public async Task<string> CallToolAsync(string? slot, string toolName, JsonObject args, CancellationToken ct)
    {
        var id = slot ?? await CurrentSlotAsync(ct);
        // Also catches an explicit ID whose Rhino has exited; the message names the ID so the
        // caller can tell which slot failed.
        if (!IsRunning(id))
            throw new McpException($"Slot '{id}' is unknown or its Rhino has exited.");
        // An explicit slot becomes the last used, so later slot-less calls follow it.
        _lastSlot = id;
        var result = await _slots[id].Client.CallToolAsync(
            new CallToolRequestParams { Name = toolName, Arguments = args.Deserialize<Dictionary<string, JsonElement>>() }, ct);
        var text = string.Join("\n", result.Content.OfType<TextContentBlock>().Select(block => block.Text));
        // IsError is a nullable bool, so only an explicit true counts as a failure, and the
        // Rhino's error text is raised again as this router's own tool error.
        return result.IsError == true ? throw new McpException(text) : text;
    }

    /// <summary>Starts a new Rhino, connects to its plug-in and returns the new slot's ID, which becomes the last used.</summary>
    public async Task<string> SpawnSlotAsync(CancellationToken ct)
    {
        var port = FreePort();
        var start = new ProcessStartInfo(_rhinoPath) { UseShellExecute = false, RedirectStandardOutput = true };
        // Tells the plug-in which port to serve MCP on; the client below connects to the same
        // port.
        start.Environment["RHMCP_PORT"] = port.ToString();
        var rhino = Process.Start(start)!;
        rhino.BeginOutputReadLine(); // drained and dropped: the router's stdout is the MCP channel
        var deadline = DateTime.UtcNow + ConnectTimeout;
        while (true)
        {
            try
            {
                var transport = new HttpClientTransport(
                    new() { Endpoint = new Uri($"http://127.0.0.1:{port}/"), TransportMode = HttpTransportMode.StreamableHttp }, _loggerFactory);
                // Fails while Rhino is still starting and not yet listening, which is what the
                // retry loop absorbs.
                var client = await McpClient.CreateAsync(transport, loggerFactory: _loggerFactory, cancellationToken: ct);
                var id = Guid.NewGuid().ToString("N")[..8];
                _slots[id] = new Slot(rhino, client);
                _lastSlot = id;
                return id;
            }
            catch (Exception e)
            {
                // Retries only if the call was not cancelled, Rhino is alive and the deadline has
                // not passed; the pause ignores ct, so a cancel is noticed by the next connection
                // attempt.
                if (e is not OperationCanceledException && !rhino.HasExited && DateTime.UtcNow < deadline)
                {
                    await Task.Delay(250, CancellationToken.None);
                    continue;
                }
                rhino.Kill(true);
                if (e is OperationCanceledException)
                    throw;
                throw new McpException($"Rhino '{_rhinoPath}' did not answer on port {port}.", e);
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        foreach (var slot in _slots.Values)
        {
            await slot.Client.DisposeAsync();
            // The client is closed before the kill, and the wait makes sure each Rhino is gone
            // before disposal returns.
            slot.Rhino.Kill(true);
            await slot.Rhino.WaitForExitAsync();
            slot.Rhino.Dispose();
        }
    }

    private async Task<string> CurrentSlotAsync(CancellationToken ct)
    {
        await _spawnLock.WaitAsync(ct);
        try
        {
            // Example: with last used "b" exited and "a" running, IsRunning("b") is false, so the
            // first running slot "a" is chosen; only when no slot runs is a Rhino spawned, still
            // under the semaphore.
            return _lastSlot is { } last && IsRunning(last) ? last
                : _slots.FirstOrDefault(pair => !pair.Value.Rhino.HasExited).Key ?? await SpawnSlotAsync(ct);
        }
        finally
        {
            _spawnLock.Release();
        }
    }

    private bool IsRunning(string id) => _slots.TryGetValue(id, out var slot) && !slot.Rhino.HasExited;

    private static int FreePort()
    {
        // Port 0 lets the OS pick a free loopback port; disposing the listener releases it for
        // Rhino to bind.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
