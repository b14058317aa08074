using System.Diagnostics;
using System.Globalization;
using Plugin;
using Plugin.Extensions;
using Resto.Front.Api;
using Serilog;
using Xunit;

/// <summary>Starts the stand-in log store and Sentry server and points the plugin's settings at it.</summary>
public sealed class Server : IDisposable
{
    private readonly List<string> lines = new();
    private readonly Process process;

    public Server()
    {
        // Port 5399 must match the two environment variables set below.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Server.dll") + " 5399") { RedirectStandardOutput = true };
        process = Process.Start(start)!;
        // Output arrives on another thread while Received reads the list, hence the lock; Data is
        // null when the stream ends.
        process.OutputDataReceived += (_, e) => { lock (lines) lines.Add(e.Data ?? ""); };
        process.BeginOutputReadLine();
        // Waits for the server to listen before any test can send to it.
        PluginTests.WaitFor(() => Received("Listening").Any());
        Environment.SetEnvironmentVariable("ELK_URL", "http://127.0.0.1:5399/");
        Environment.SetEnvironmentVariable("SENTRY_DSN", "http://key@127.0.0.1:5399/56");
    }

    public string[] Received(string prefix)
    {
        lock (lines) return lines.Where(line => line.StartsWith(prefix)).ToArray();
    }

    /// <summary>
    /// Runs once, after the last test of the class.
    /// </summary>
    public void Dispose() => process.Kill();
}

public sealed class PluginTests : IClassFixture<Server>
{
    private static readonly Guid TerminalId = Guid.NewGuid();
    private readonly Server server;
    private readonly StringWriter terminalLog = new();

    public PluginTests(Server server)
    {
        this.server = server;
        Console.SetOut(terminalLog);
        PluginContext.Operations.HostTerminal = new Terminal { Id = TerminalId, Name = "Terminal 1" };
        PluginContext.Operations.HostRestaurant = new Restaurant { Name = "Restaurant 1", DepartmentCode = "R1" };
    }

    internal static void WaitFor(Func<bool> condition)
    {
        // Polls at most 200 times, 50 ms apart, so about 10 seconds, and returns without failing;
        // the asserts that follow report a timeout.
        for (var i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
    }

    private string[] Lines() => terminalLog.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

    [Fact]
    public void LoadStartsTheCore()
    {
        using var plugin = new EntryPoint();
        Assert.Equal(new[] { "INFO Plugin iiko-sailplay started: dev 2.0.0.657370037." }, Lines());
    }

    [Fact]
    public void OrderChangesAreLogged()
    {
        using var plugin = new EntryPoint();
        PluginContext.Notifications.RaiseOrderChanged(new Order { Number = 1 });
        PluginContext.Notifications.RaiseOrderChanged(new Order { Number = 2 });
        // Skip(1) drops the start message written on load.
        Assert.Equal(new[] { "INFO Order 1 changed.", "INFO Order 2 changed." }, Lines().Skip(1));
    }

    [Fact]
    public void UnloadStopsTheCoreAndEndsTheLog()
    {
        new EntryPoint().Dispose();
        // Points logging back at the terminal so that, if the order handler still ran, "Order 3"
        // would show up in the captured log.
        Log.Logger = new LoggerConfiguration().WriteTo.IikoSink().CreateLogger();
        PluginContext.Notifications.RaiseOrderChanged(new Order { Number = 3 });
        Assert.DoesNotContain(Lines(), line => line.Contains("Order 3"));
        Assert.Equal("INFO Plugin stopped.", Lines().Last());
    }

    [Fact]
    public void LoadWithoutTerminalLogsTheErrorAndStillUnloads()
    {
        // With no host terminal, loading is expected to log the NullReferenceException as the
        // first line and still unload cleanly.
        PluginContext.Operations.HostTerminal = null;
        var plugin = new EntryPoint();
        plugin.Dispose();
        Assert.StartsWith("ERROR ", Lines()[0]);
        Assert.Contains("NullReferenceException", Lines()[0]);
        Assert.Equal("INFO Plugin stopped.", Lines().Last());
    }

    [Fact]
    public void TerminalLogMapsLevelsAndRendersWithTheFormatProvider()
    {
        // Verbose is enabled so every level reaches the sink; the comma separator makes 1.5 render
        // as "1,5".
        var logger = new LoggerConfiguration().MinimumLevel.Verbose()
            .WriteTo.IikoSink(new NumberFormatInfo { NumberDecimalSeparator = "," }).CreateLogger();
        logger.Error(new InvalidOperationException("broken"), "failed {Value}", 1.5);
        logger.Error("error");
        logger.Information("info");
        logger.Warning("warning");
        logger.Fatal("fatal");
        logger.Debug("debug");
        logger.Verbose("verbose");
        // Only Error maps to ERROR and Information to INFO; Warning, Fatal, Debug and Verbose all
        // map to WARN, and an exception follows the message after a space.
        Assert.Equal(new[] { "ERROR failed 1,5 System.InvalidOperationException: broken", "ERROR error", "INFO info",
            "WARN warning", "WARN fatal", "WARN debug", "WARN verbose" }, Lines());
    }

    [Fact]
    public void RemoteSinksReceiveTheirEvents()
    {
        using (new EntryPoint())
        {
            Log.Warning("Remote warning");
            Log.Information("Remote information");
        }
        // Delivery to the server is not immediate, so this waits for both lines after the using
        // block ends.
        WaitFor(() => server.Received("sentry warning: Remote warning").Any() && server.Received("log Information: Remote information").Any());

        var logged = Assert.Single(server.Received("log Information: Remote information"));
        Assert.Contains("\"ProjectName\":\"iiko-sailplay\",\"SourceName\":\"plugin\",\"ReleaseVersion\":\"2.0.0.657370037\",\"ReleaseType\":\"dev\"", logged);
        var sent = Assert.Single(server.Received("sentry warning: Remote warning"));
        Assert.Contains($"environment=dev release=2.0.0.657370037 user={TerminalId}", sent);
        Assert.Contains($"\"TerminalId\":\"{TerminalId}\",\"TerminalName\":\"Terminal 1\",\"RestaurantName\":\"Restaurant 1\",\"DepartmentCode\":\"R1\"", sent);
        // Information reaches the log store but not Sentry; Warning reaches Sentry as an event.
        Assert.DoesNotContain(server.Received("sentry"), line => line.Contains("Remote information"));
    }
}
