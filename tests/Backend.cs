using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// Starts the backend stand-in (stubs/server) on a free port of this machine for the tests that
/// need the game's servers, and stops it after them.
/// </summary>
public sealed class Backend : IDisposable
{
    readonly Process process;
    public string EndPoint { get; }

    public Backend()
    {
        string dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "server"))) dir = Path.GetDirectoryName(dir);
        process = Process.Start(new ProcessStartInfo("node", "server.js --port 0")
        {
            WorkingDirectory = Path.Combine(dir, "stubs", "server"),
            RedirectStandardOutput = true,
            UseShellExecute = false,
        });
        string line = process.StandardOutput.ReadLine();
        Assert.StartsWith("LISTENING ", line);
        EndPoint = "http://127.0.0.1:" + line.Substring("LISTENING ".Length).Trim();
    }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill();
        process.Dispose();
    }
}

[CollectionDefinition("backend")]
public class BackendCollection : ICollectionFixture<Backend> { }
