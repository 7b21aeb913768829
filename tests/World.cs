using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

/// <summary>
/// What every test shares: one save folder for the whole run (SaveLoadManager keeps the paths it
/// was first given), before each test the game's server pointed back at a port of this machine where
/// nothing answers (ServerTests points it at a port of its own for the stand-in) and the resources
/// beside the program, a clean engine and profile, and presses as a player makes them through UIEventListener.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected EngineTest() { World.Reset(); }

    public void Dispose() { World.Reset(); }
}

public static class World
{
    public static readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
    static readonly int NoServerPort = FreePort();

    static World()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveFolder);
        Debug.Quiet = true;
    }

    public static string SavePath(string file) { return Path.Combine(SaveFolder, file); }

    public static void PointServerAt(int port)
    {
        Environment.SetEnvironmentVariable("GAME_SERVER_URI", "http://127.0.0.1:" + port + "/");
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Runs frames in real time, as the server's answers take it, until the condition holds; false after ten seconds.</summary>
    public static bool RunUntilAnswered(Func<bool> condition)
    {
        for (int i = 0; i < 1000 && !condition(); i++)
        {
            Engine.Step();
            Thread.Sleep(10);
        }
        return condition();
    }

    /// <summary>A clean engine, profile and context, the server pointed back where nothing answers and the bundled resources back in use.</summary>
    public static void Reset()
    {
        PointServerAt(NoServerPort);
        Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", null);
        Engine.Reset();
        Social.Reset();
        if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
        Directory.CreateDirectory(SaveFolder);
        Singleton<GameContext>.Instance.Clear();
    }

    /// <summary>A new object holding the component, under the parent if one is given.</summary>
    public static T Add<T>(string name, GameObject parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    /// <summary>Whether a panel (a scene root) is showing.</summary>
    public static bool Shown(Component panel) { return panel.gameObject.activeSelf; }

    /// <summary>Press and release, a frame each, as NGUI reports a tap on the button.</summary>
    public static void Press(GameObject button)
    {
        button.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        Engine.Step();
        button.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        Engine.Step();
    }

    public static void Press(Component button) { Press(button.gameObject); }
}
