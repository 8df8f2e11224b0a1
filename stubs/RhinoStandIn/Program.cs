// Stand-in for Rhino with the RhMcp plug-in loaded: Rhino is not available on these machines.
// It serves MCP over HTTP on 127.0.0.1 at the port in RHMCP_PORT, writes nothing to stdout, and answers
// every tools/call with one text block: {"pid": its process id, "tool": the tool's name, "arguments": as received}.
// It does no geometry.
using System.Text.Json;
using ModelContextProtocol.Protocol;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.UseUrls($"http://127.0.0.1:{Environment.GetEnvironmentVariable("RHMCP_PORT")}");
builder.Services.AddMcpServer().WithHttpTransport().WithCallToolHandler((request, ct) => ValueTask.FromResult(new CallToolResult
{
    Content = [new TextContentBlock
    {
        Text = JsonSerializer.Serialize(new { pid = Environment.ProcessId, tool = request.Params!.Name, arguments = request.Params.Arguments }),
    }],
}));
var app = builder.Build();
app.MapMcp();
app.Run();
