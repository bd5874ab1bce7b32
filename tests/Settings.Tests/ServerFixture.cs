using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Settings.Tests;

/// <summary>
/// Starts the built server stand-in on a free loopback port for the tests that call the server,
/// and stops it after them.
/// </summary>
public sealed class ServerFixture : IDisposable
{
    private readonly Process _server;

    public string Url { get; }

    public ServerFixture()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        // The stand-in's own output folder, of the same configuration as the tests.
        var folder = AppContext.BaseDirectory.Replace(Path.Combine("tests", "Settings.Tests"), Path.Combine("stubs", "SettingsServer"));
        _server = Process.Start(Tool.StartInfo(folder, Path.Combine(folder, "SettingsServer.dll"), ["--urls", Url]))!;
        string? line;
        while ((line = _server.StandardOutput.ReadLine()) is not null && !line.Contains("Now listening on"))
        {
        }

        if (line is null)
        {
            throw new InvalidOperationException($"The server stand-in did not start: {_server.StandardError.ReadToEnd()}");
        }

        // Keep reading what it prints so that it never blocks on a full pipe.
        _ = _server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        _ = _server.StandardError.BaseStream.CopyToAsync(Stream.Null);
    }

    public void Dispose()
    {
        _server.Kill(entireProcessTree: true);
        _server.WaitForExit();
        _server.Dispose();
    }
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture>
{
}
