/*
 * Exposes the create_object tool, marked destructive, and forwards each call to the dispatcher.
 * The type, parameters, layer and name are packed into a JSON object keyed by parameter name.
 */
using System.Text.Json.Nodes;
using System.ComponentModel;
using ModelContextProtocol.Server;

namespace RhMcp.Router.Tools.Generated;

[McpServerToolType]
public class CreateObjectToolProxy
{
    private readonly ProxyDispatcher _proxy;

    public CreateObjectToolProxy(ProxyDispatcher proxy) => _proxy = proxy;

    [McpServerTool(Name = "create_object", Title = "Create Object", ReadOnly = false, Destructive = true)]
    [Description("Create geometry using Rhino commands. Wraps run_command for reliable object creation.")]
    public Task<string> InvokeAsync(
        [Description("Geometry type: point, line, box, sphere, circle, polyline")] string type,
        [Description("Geometry parameters as JSON")] string parameters,
        [Description("Optional layer name")] string? layer = null,
        [Description("Optional object name")] string? name = null,
        [Description("Slot ID returned by spawn_slot. Omit to use the Rhino you're already working in (the one you last used, or one you have open); a new Rhino is auto-spawned only if none is running.")] string? slot = null,
        CancellationToken ct = default)
    {
        var args = new JsonObject();
        args["type"] = JsonValue.Create(type);
        // parameters is not parsed here; the JSON text travels as one JSON string value, so the
        // text {"r":2} is sent as a quoted, escaped string.
        args["parameters"] = JsonValue.Create(parameters);
        // layer and name keep their keys even when omitted, because a null string is written as
        // JSON null.
        args["layer"] = JsonValue.Create(layer);
        args["name"] = JsonValue.Create(name);
        return _proxy.CallToolAsync(slot, "create_object", args, ct);
    }
}
