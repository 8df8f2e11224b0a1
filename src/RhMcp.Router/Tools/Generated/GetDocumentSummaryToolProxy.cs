/*
 * Exposes the read-only get_document_summary tool and forwards each call to the dispatcher with
 * its two flags packed into a JSON object. It takes no object IDs, so only the flags and the slot
 * shape the request.
 */
using System.Text.Json.Nodes;
using System.ComponentModel;
using ModelContextProtocol.Server;

namespace RhMcp.Router.Tools.Generated;

[McpServerToolType]
public class GetDocumentSummaryToolProxy
{
    private readonly ProxyDispatcher _proxy;

    public GetDocumentSummaryToolProxy(ProxyDispatcher proxy) => _proxy = proxy;

    [McpServerTool(Name = "get_document_summary", Title = "Get Document Summary", ReadOnly = true, Destructive = false)]
    [Description("Get a summary of the current Rhino document: layers, object counts, selected objects, and viewport info.")]
    public Task<string> InvokeAsync(
        [Description("Include layer details (default: true)")] bool include_layers = true,
        [Description("Include object type breakdown (default: true)")] bool include_object_types = true,
        [Description("Slot ID returned by spawn_slot. Omit to use the Rhino you're already working in (the one you last used, or one you have open); a new Rhino is auto-spawned only if none is running.")] string? slot = null,
        CancellationToken ct = default)
    {
        var args = new JsonObject();
        // Both flags are always written, true when omitted, so the dispatcher receives explicit
        // booleans rather than absent keys.
        args["include_layers"] = JsonValue.Create(include_layers);
        args["include_object_types"] = JsonValue.Create(include_object_types);
        // slot stays null when omitted and is passed on as is.
        return _proxy.CallToolAsync(slot, "get_document_summary", args, ct);
    }
}
