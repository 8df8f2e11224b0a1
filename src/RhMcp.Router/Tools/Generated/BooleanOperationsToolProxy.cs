/*
 * Exposes the boolean_operations tool, marked destructive, and forwards each call to the
 * dispatcher. The operation name and the object IDs are packed into a JSON object keyed by
 * parameter name.
 */
using System.Text.Json.Nodes;
using System.ComponentModel;
using ModelContextProtocol.Server;

namespace RhMcp.Router.Tools.Generated;

[McpServerToolType]
public class BooleanOperationsToolProxy
{
    private readonly ProxyDispatcher _proxy;

    public BooleanOperationsToolProxy(ProxyDispatcher proxy) => _proxy = proxy;

    [McpServerTool(Name = "boolean_operations", Title = "Boolean Operations", ReadOnly = false, Destructive = true)]
    [Description("Perform boolean operations (union, difference) on two Brep objects using Rhino commands.")]
    public Task<string> InvokeAsync(
        [Description("Operation type: union, difference")] string operation,
        [Description("List of object IDs to operate on. For difference: first is target, rest are subtracted.")] string[] object_ids,
        [Description("Slot ID returned by spawn_slot. Omit to use the Rhino you're already working in (the one you last used, or one you have open); a new Rhino is auto-spawned only if none is running.")] string? slot = null,
        CancellationToken ct = default)
    {
        var args = new JsonObject();
        // No check against union or difference happens here; the operation string is sent exactly
        // as given.
        args["operation"] = JsonValue.Create(operation);
        var objectIdsArray = new JsonArray();
        // IDs are added in the caller's order, which the tool description relies on to treat the
        // first as the target of a difference; a null array throws in this loop.
        foreach (var item in object_ids)
            objectIdsArray.Add(JsonValue.Create(item));
        args["object_ids"] = objectIdsArray;
        return _proxy.CallToolAsync(slot, "boolean_operations", args, ct);
    }
}
