/*
 * Exposes the spawn_slot MCP tool, which the router finds through WithToolsFromAssembly, and hands
 * the call to the singleton ProxyDispatcher that DI injects. It returns the new slot's ID as the
 * tool's text.
 */
using System.ComponentModel;
using ModelContextProtocol.Server;

namespace RhMcp.Router.Tools;

[McpServerToolType]
public class SpawnSlotTool
{
    private readonly ProxyDispatcher _proxy;

    public SpawnSlotTool(ProxyDispatcher proxy) => _proxy = proxy;

    [McpServerTool(Name = "spawn_slot", Title = "Spawn Slot", ReadOnly = false, Destructive = false)]
    [Description("Start a new Rhino and return its slot ID. Pass it as 'slot' to the other tools to work in that Rhino; it also becomes the one you last used.")]
    public Task<string> InvokeAsync(CancellationToken ct = default) => _proxy.SpawnSlotAsync(ct);
}
