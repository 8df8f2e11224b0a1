using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using RhMcp.Router;

var builder = Host.CreateApplicationBuilder(args);
// stdout is the MCP channel: every log line goes to stderr.
builder.Logging.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace);
// One shared dispatcher for all tools; the host disposes it on shutdown, killing its Rhinos.
builder.Services.AddSingleton<ProxyDispatcher>();
builder.Services.AddMcpServer().WithStdioServerTransport().WithToolsFromAssembly();
await builder.Build().RunAsync();
