/*
 * Shared test scaffolding. It covers unique temporary folders and zips that hold one
 * marker-writing shell script. It also starts a GameServer on a free loopback port, polls a
 * condition for up to twenty seconds and captures console output.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The launcher's scripts share static state, as they do in the engine: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class World
{
    /// <summary>
    /// Each call creates a new uniquely named folder with the "launcher-test" prefix.
    /// </summary>
    public static string NewFolder() => Directory.CreateTempSubdirectory("launcher-test").FullName;

    // A zip with one executable script, which writes the marker file when it runs.
    public static void Zip(string zip, string executable, string marker)
    {
        var content = NewFolder();
        var script = Path.Combine(content, executable);
        // The marker path is single-quoted so spaces in temporary paths don't split it.
        File.WriteAllText(script, $"#!/bin/sh\necho ran > '{marker}'\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // The script sits at the zip's root, so extracting puts a file named after the executable
        // directly in the target folder.
        ZipFile.CreateFromDirectory(content, zip);
    }

    public static GameServer Server(string game, string launcher, bool maintenance, string folder)
    {
        // Port 0 makes the system pick a free port; the listener is stopped so the GameServer can
        // bind it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // Arguments in order are port, game version, launcher version, the maintenance flag as
        // True or False, the served folder and credentials as account:password.
        return new GameServer(new[] { port.ToString(), game, launcher, maintenance.ToString(), folder, "alice:secret" });
    }

    public static void WaitFor(Func<bool> condition)
    {
        var until = DateTime.Now.AddSeconds(20);
        while (!condition())
        {
            // Failing the assertion ends the test with "timed out" instead of hanging; the
            // condition is checked every 20 ms.
            Assert.True(DateTime.Now < until, "timed out");
            Thread.Sleep(20);
        }
    }

    public static string Output(Action action)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            // The original writer is restored even when the action throws, and the captured text
            // is returned.
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
