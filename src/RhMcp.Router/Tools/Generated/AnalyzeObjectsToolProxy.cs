/*
 * Exposes the read-only analyze_objects tool and forwards each call to the dispatcher. The
 * arguments are packed into a JSON object keyed by the parameter names, and the dispatcher's task
 * is returned as is.
 */
using System.Text.Json.Nodes;
using System.ComponentModel;
using ModelContextProtocol.Server;

namespace RhMcp.Router.Tools.Generated;

[McpServerToolType]
public class AnalyzeObjectsToolProxy
{
    private readonly ProxyDispatcher _proxy;

    public AnalyzeObjectsToolProxy(ProxyDispatcher proxy) => _proxy = proxy;

    [McpServerTool(Name = "analyze_objects", Title = "Analyze Objects", ReadOnly = true, Destructive = false)]
    [Description("Analyze objects: get bounding box, centroid, and other geometric properties.")]
    public Task<string> InvokeAsync(
        [Description("Object IDs to analyze")] string[] object_ids,
        [Description("Properties to compute: bounding_box, centroid, all (default: all)")] string properties = "all",
        [Description("Slot ID returned by spawn_slot. Omit to use the Rhino you're already working in (the one you last used, or one you have open); a new Rhino is auto-spawned only if none is running.")] string? slot = null,
        CancellationToken ct = default)
    {
        var args = new JsonObject();
        var objectIdsArray = new JsonArray();
        // object_ids must not be null, since the loop reads it directly; the IDs are copied in the
        // caller's order as JSON strings.
        foreach (var item in object_ids)
            objectIdsArray.Add(JsonValue.Create(item));
        args["object_ids"] = objectIdsArray;
        // properties goes out unchecked against the listed names, and is "all" when the caller
        // omits it.
        args["properties"] = JsonValue.Create(properties);
        return _proxy.CallToolAsync(slot, "analyze_objects", args, ct);
    }
}
