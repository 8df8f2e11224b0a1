using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using Xunit;

namespace RhMcp.Router.Tests;

/// <summary>Starts the built router over stdio, as an MCP client app does, with RHINO_PATH pointing at the built Rhino stand-in.</summary>
public class RouterTests
{
    /// <summary>
    /// Five levels up from a base directory like
    /// tests/RhMcp.Router.Tests/bin/Debug/&lt;framework&gt;/ is the repository root.
    /// </summary>
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
    private static readonly string Output = Path.GetRelativePath(Path.Combine(Root, "tests/RhMcp.Router.Tests"), AppContext.BaseDirectory);

    private static Task<McpClient> StartRouterAsync() => McpClient.CreateAsync(new StdioClientTransport(new()
    {
        Command = "dotnet",
        Arguments = [Path.Combine(Root, "src/RhMcp.Router", Output, "RhMcp.Router.dll")],
        EnvironmentVariables = new Dictionary<string, string?>
        {
            ["RHINO_PATH"] = Path.Combine(Root, "stubs/RhinoStandIn", Output, OperatingSystem.IsWindows() ? "RhinoStandIn.exe" : "RhinoStandIn"),
        },
    }));

    /// <summary>
    /// The SDK call takes object-valued arguments, so each parsed JsonElement is boxed as it
    /// stands.
    /// </summary>
    private static async Task<CallToolResult> CallAsync(McpClient router, string tool, string argsJson) =>
        await router.CallToolAsync(tool, JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(argsJson)!.ToDictionary(p => p.Key, p => (object?)p.Value));

    /// <summary>
    /// Single throws unless the result holds exactly one content block.
    /// </summary>
    private static string Text(CallToolResult result) => ((TextContentBlock)result.Content.Single()).Text;

    /// <summary>Calls a tool and returns what the stand-in Rhino received.</summary>
    private static async Task<JsonNode> ReachedAsync(McpClient router, string tool, string argsJson)
    {
        var result = await CallAsync(router, tool, argsJson);
        // Passes when IsError is false or null.
        Assert.NotEqual(true, result.IsError);
        return JsonNode.Parse(Text(result))!;
    }

    /// <summary>
    /// get_document_summary serves as a probe: the pid it echoes tells which Rhino served the call.
    /// The $$ raw string keeps single braces literal.
    /// </summary>
    private static async Task<int> PidAsync(McpClient router, string? slot = null) =>
        (int)(await ReachedAsync(router, "get_document_summary", slot is null ? "{}" : $$"""{"slot":"{{slot}}"}"""))["pid"]!;

    private static bool HasExited(int pid)
    {
        // GetProcessById throws ArgumentException when no process has that pid, which counts as
        // exited.
        try { return Process.GetProcessById(pid).HasExited; }
        catch (ArgumentException) { return true; }
    }

    [Theory]
    [InlineData("analyze_objects", """{"object_ids":["a","b"]}""", """{"object_ids":["a","b"],"properties":"all"}""")]
    [InlineData("boolean_operations", """{"operation":"difference","object_ids":["t","s1","s2"]}""", """{"operation":"difference","object_ids":["t","s1","s2"]}""")]
    [InlineData("check_geometry_interference", """{}""", """{"tolerance":null,"allow_touching":true}""")]
    [InlineData("create_object", """{"type":"sphere","parameters":"{\"radius\":2}","layer":"L1"}""", """{"type":"sphere","parameters":"{\"radius\":2}","layer":"L1","name":null}""")]
    [InlineData("curve_operations", """{"operation":"offset","object_ids":["c1","c2"],"parameters":"{}"}""", """{"operation":"offset","object_ids":["c1","c2"],"parameters":"{}"}""")]
    [InlineData("get_document_summary", """{"include_layers":false}""", """{"include_layers":false,"include_object_types":true}""")]
    [InlineData("measure_objects", """{"object_ids_a":["a","b"]}""", """{"object_ids_a":["a","b"]}""")]
    [InlineData("modify_object", """{"id":"g1","modification":"move","parameters":"[1,0,0]"}""", """{"id":"g1","modification":"move","parameters":"[1,0,0]"}""")]
    public async Task ToolCallReachesRhinoWithItsArguments(string tool, string argsJson, string expectedJson)
    {
        await using var router = await StartRouterAsync();
        var reached = await ReachedAsync(router, tool, argsJson);
        Assert.Equal(tool, (string)reached["tool"]!);
        // Compared as JSON trees, so key order does not matter, but every expected key must
        // arrive, including keys absent from the input such as properties set to all.
        Assert.True(JsonNode.DeepEquals(JsonNode.Parse(expectedJson), reached["arguments"]), reached.ToJsonString());
    }

    [Fact]
    public async Task SpawnedSlotsReachTheirOwnRhinoAndNoSlotGoesToTheLastUsed()
    {
        await using var router = await StartRouterAsync();
        var a = Text(await CallAsync(router, "spawn_slot", "{}"));
        var b = Text(await CallAsync(router, "spawn_slot", "{}"));
        var (pidA, pidB) = (await PidAsync(router, a), await PidAsync(router, b));
        Assert.NotEqual(pidA, pidB);
        // No slot goes to b, the slot spawned last.
        Assert.Equal(pidB, await PidAsync(router));
        // An explicit call to a makes a the last used, so the next slot-less call must reach pidA.
        await PidAsync(router, a);
        Assert.Equal(pidA, await PidAsync(router));

        // This ends the router; its shutdown must dispose the dispatcher, which kills each Rhino
        // and waits for it to exit.
        await router.DisposeAsync();
        Assert.True(HasExited(pidA) && HasExited(pidB), "the router's shutdown leaves its Rhinos running");
    }

    [Fact]
    public async Task ConcurrentCallsWithoutSlotSpawnOneRhino()
    {
        await using var router = await StartRouterAsync();
        // Both calls start with no slot: one takes the semaphore and spawns, and the other then
        // finds that Rhino running.
        var pids = await Task.WhenAll(PidAsync(router), PidAsync(router));
        Assert.Equal(pids[0], pids[1]);
    }

    [Fact]
    public async Task UnknownSlotIsToolErrorNamingIt()
    {
        await using var router = await StartRouterAsync();
        var result = await CallAsync(router, "get_document_summary", """{"slot":"no-such-slot"}""");
        Assert.True(result.IsError);
        Assert.Contains("no-such-slot", Text(result));
    }

    [Fact]
    public async Task ExitedSlotIsPassedOverWithoutSlotAndAnErrorWithIt()
    {
        await using var router = await StartRouterAsync();
        var a = Text(await CallAsync(router, "spawn_slot", "{}"));
        var b = Text(await CallAsync(router, "spawn_slot", "{}"));
        var pidA = await PidAsync(router, a);
        // Kills B behind the router's back; using releases the Process handle afterwards.
        using (var rhinoB = Process.GetProcessById(await PidAsync(router, b)))
        {
            rhinoB.Kill();
            rhinoB.WaitForExit();
        }

        // b is the last used but has exited, so the slot-less call falls through to a, the only
        // running slot.
        Assert.Equal(pidA, await PidAsync(router));
        var result = await CallAsync(router, "get_document_summary", $$"""{"slot":"{{b}}"}""");
        Assert.True(result.IsError);
        Assert.Contains(b, Text(result));
    }
}
