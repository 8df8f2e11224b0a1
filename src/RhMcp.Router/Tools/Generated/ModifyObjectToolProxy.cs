/*
 * Exposes the modify_object tool, marked destructive, and forwards each call to the dispatcher.
 * One object ID, the modification kind and its parameter text are packed into a JSON object keyed
 * by parameter name.
 */
using System.Text.Json.Nodes;
using System.ComponentModel;
using ModelContextProtocol.Server;

namespace RhMcp.Router.Tools.Generated;

[McpServerToolType]
public class ModifyObjectToolProxy
{
    private readonly ProxyDispatcher _proxy;

    public ModifyObjectToolProxy(ProxyDispatcher proxy) => _proxy = proxy;

    [McpServerTool(Name = "modify_object", Title = "Modify Object", ReadOnly = false, Destructive = true)]
    [Description("Move, rotate, scale, rename, delete, or change layer of an object by ID using Rhino commands.")]
    public Task<string> InvokeAsync(
        [Description("Object ID (GUID string)")] string id,
        [Description("Modification type: move, rotate, scale, rename, delete, set_layer")] string modification,
        [Description("Parameters as JSON")] string parameters,
        [Description("Slot ID returned by spawn_slot. Omit to use the Rhino you're already working in (the one you last used, or one you have open); a new Rhino is auto-spawned only if none is running.")] string? slot = null,
        CancellationToken ct = default)
    {
        var args = new JsonObject();
        // The ID is sent as a plain string, and no GUID format check happens here.
        args["id"] = JsonValue.Create(id);
        args["modification"] = JsonValue.Create(modification);
        // parameters travels as an unparsed JSON string, and a null value would be sent as JSON
        // null.
        args["parameters"] = JsonValue.Create(parameters);
        return _proxy.CallToolAsync(slot, "modify_object", args, ct);
    }
}
