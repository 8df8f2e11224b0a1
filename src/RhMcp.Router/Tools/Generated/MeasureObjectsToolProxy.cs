/*
 * Exposes the read-only measure_objects tool and forwards each call to the dispatcher. It packs
 * one required and one optional set of object IDs into a JSON object keyed by parameter name.
 */
using System.Text.Json.Nodes;
using System.ComponentModel;
using ModelContextProtocol.Server;

namespace RhMcp.Router.Tools.Generated;

[McpServerToolType]
public class MeasureObjectsToolProxy
{
    private readonly ProxyDispatcher _proxy;

    public MeasureObjectsToolProxy(ProxyDispatcher proxy) => _proxy = proxy;

    [McpServerTool(Name = "measure_objects", Title = "Measure Objects", ReadOnly = true, Destructive = false)]
    [Description("Measure distances between objects and bounding box gaps.")]
    public Task<string> InvokeAsync(
        [Description("First set of object IDs")] string[] object_ids_a,
        [Description("Second set of object IDs (if empty, measures within first set)")] string[]? object_ids_b = null,
        [Description("Slot ID returned by spawn_slot. Omit to use the Rhino you're already working in (the one you last used, or one you have open); a new Rhino is auto-spawned only if none is running.")] string? slot = null,
        CancellationToken ct = default)
    {
        var args = new JsonObject();
        var objectIdsAArray = new JsonArray();
        // object_ids_a is required and must not be null, since the loop reads it directly.
        foreach (var item in object_ids_a)
            objectIdsAArray.Add(JsonValue.Create(item));
        args["object_ids_a"] = objectIdsAArray;
        // When object_ids_b is null the key is omitted, so a call with only ["p","q"] sends just
        // object_ids_a; an empty b array is still sent as [].
        if (object_ids_b is not null)
        {
            var objectIdsBArray = new JsonArray();
            foreach (var item in object_ids_b)
                objectIdsBArray.Add(JsonValue.Create(item));
            args["object_ids_b"] = objectIdsBArray;
        }
        return _proxy.CallToolAsync(slot, "measure_objects", args, ct);
    }
}
