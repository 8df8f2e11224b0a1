/*
 * Exposes the curve_operations tool, marked destructive, and forwards each call to the dispatcher.
 * The operation, the curve IDs and the parameter text are packed into a JSON object keyed by
 * parameter name.
 */
using System.Text.Json.Nodes;
using System.ComponentModel;
using ModelContextProtocol.Server;

namespace RhMcp.Router.Tools.Generated;

[McpServerToolType]
public class CurveOperationsToolProxy
{
    private readonly ProxyDispatcher _proxy;

    public CurveOperationsToolProxy(ProxyDispatcher proxy) => _proxy = proxy;

    [McpServerTool(Name = "curve_operations", Title = "Curve Operations", ReadOnly = false, Destructive = true)]
    [Description("Perform curve operations: offset, split, join, mirror.")]
    public Task<string> InvokeAsync(
        [Description("Operation: offset, split, join, mirror")] string operation,
        [Description("Object ID(s) of curve(s)")] string[] object_ids,
        [Description("Parameters as JSON")] string parameters,
        [Description("Slot ID returned by spawn_slot. Omit to use the Rhino you're already working in (the one you last used, or one you have open); a new Rhino is auto-spawned only if none is running.")] string? slot = null,
        CancellationToken ct = default)
    {
        var args = new JsonObject();
        args["operation"] = JsonValue.Create(operation);
        var objectIdsArray = new JsonArray();
        // A null object_ids throws in this loop; an empty array is sent as [], and the IDs keep
        // the caller's order.
        foreach (var item in object_ids)
            objectIdsArray.Add(JsonValue.Create(item));
        args["object_ids"] = objectIdsArray;
        // The parameter JSON is forwarded as a single string value, without being parsed or
        // validated here.
        args["parameters"] = JsonValue.Create(parameters);
        return _proxy.CallToolAsync(slot, "curve_operations", args, ct);
    }
}
