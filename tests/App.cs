// Test helper: starts the app through the host, as a user does, in a data folder of its own.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public sealed class App : IDisposable
{
    public readonly string DataPath = Path.Combine(Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString("N"));

    /// <summary>Prepares the data folder; Start runs the app in it.</summary>
    public App(string settingsJson = "{}")
    {
        Directory.CreateDirectory(DataPath);
        File.WriteAllText(Path.Combine(DataPath, "Settings.json"), settingsJson);
        Environment.SetEnvironmentVariable("DATA_PATH", DataPath);
    }

    public App Start()
    {
        Player.Reset();
        Scenes.RegisterAll();
        Player.LoadMainScene(Scenes.MainScene);
        Player.Execute("screen");
        return this;
    }

    public string Do(string command) => Player.Execute(command);

    public string Screen() => Player.Execute("screen");

    /// <summary>The screen once it shows text, or after some seconds.</summary>
    public string ScreenWith(string text)
    {
        WaitFor(() => Screen().Contains(text));
        return Screen();
    }

    /// <summary>Runs frames until the condition holds, five seconds at the most.</summary>
    public bool WaitFor(Func<bool> condition)
    {
        for (int tries = 0; tries < 10 && !condition(); tries++)
        {
            Player.Execute("wait 0.5");
        }
        return condition();
    }

    public void Dispose() => Player.Reset();

    /// <summary>Runs a server of stubs/Servers on a free port of this machine; returns its URL.</summary>
    public static string Serve(Action<string[]> server, params string[] args)
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string[] all = new string[args.Length + 2];
        all[0] = "--port";
        all[1] = port.ToString();
        args.CopyTo(all, 2);
        new Thread(() => server(all)) { IsBackground = true }.Start();
        for (int tries = 0; tries < 50; tries++)
        {
            try
            {
                using TcpClient client = new TcpClient("localhost", port);
                break;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        return $"http://localhost:{port}";
    }
}
