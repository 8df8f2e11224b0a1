/*
 * Exposes the read-only check_geometry_interference tool and forwards each call to the dispatcher.
 * Every parameter is optional, and the arguments are packed into a JSON object keyed by parameter
 * name, with the dispatcher's task returned directly.
 */
using System.Text.Json.Nodes;
using System.ComponentModel;
using ModelContextProtocol.Server;

namespace RhMcp.Router.Tools.Generated;

[McpServerToolType]
public class CheckGeometryInterferenceToolProxy
{
    private readonly ProxyDispatcher _proxy;

    public CheckGeometryInterferenceToolProxy(ProxyDispatcher proxy) => _proxy = proxy;

    [McpServerTool(Name = "check_geometry_interference", Title = "Check Geometry Interference", ReadOnly = true, Destructive = false)]
    [Description("Check solid Breps for physical interference. Surface contact is reported separately from volume penetration; no geometry is modified.")]
    public Task<string> InvokeAsync(
        [Description("Object IDs to check. Omit or pass an empty array to check all active Brep objects.")] string[]? object_ids = null,
        [Description("Intersection tolerance. Defaults to the document absolute tolerance.")] double? tolerance = null,
        [Description("Whether face/edge/point-only contact is allowed. Defaults to true.")] bool allow_touching = true,
        [Description("Slot ID returned by spawn_slot. Omit to use the Rhino you're already working in (the one you last used, or one you have open); a new Rhino is auto-spawned only if none is running.")] string? slot = null,
        CancellationToken ct = default)
    {
        var args = new JsonObject();
        // A null object_ids leaves the key out entirely, while an empty array is sent as []; the
        // tool description treats both as a request to check all active Breps.
        if (object_ids is not null)
        {
            var objectIdsArray = new JsonArray();
            foreach (var item in object_ids)
                objectIdsArray.Add(JsonValue.Create(item));
            args["object_ids"] = objectIdsArray;
        }
        // Unlike object_ids, the tolerance key is always present: JsonValue.Create on a null
        // double? yields null, so an omitted tolerance is sent as JSON null rather than dropped.
        args["tolerance"] = JsonValue.Create(tolerance);
        args["allow_touching"] = JsonValue.Create(allow_touching);
        return _proxy.CallToolAsync(slot, "check_geometry_interference", args, ct);
    }
}
