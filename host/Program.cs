// The start: does Unity's part and no more. It points the save folder at a folder of its own,
// points the game's server at the stand-in on this machine (setting GAME_SERVER_URI, default
// http://127.0.0.1:5080/), creates the boot object with LaunchGame, runs the frame loop in real time
// for the seconds given, ends the application and prints what the game then holds.
// Usage: dotnet run --project host -- [SECONDS] [SAVE_FOLDER]
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 3f;
        string folder = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
        if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Directory.GetCurrentDirectory(), "run-data");
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.GetFullPath(folder));
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER_URI")))
            Environment.SetEnvironmentVariable("GAME_SERVER_URI", "http://127.0.0.1:5080/");

        var boot = new GameObject("LaunchGame");
        boot.AddComponent<LaunchGame>();
        for (float t = 0; t < seconds; t += Engine.FrameStep)
        {
            Engine.Step();
            Thread.Sleep((int)(Engine.FrameStep * 1000));
        }
        Engine.Quit();

        Console.WriteLine("state: " + GameStateManager.Instance.CurrentState);
        Console.WriteLine("loading: " + GameStateManager.Instance.Loading);
        Console.WriteLine("music: " + (Options.Instance.MusicEnabled ? "on" : "off"));
        Console.WriteLine("sound: " + (Options.Instance.SFXEnabled ? "on" : "off"));
        Console.WriteLine("session: " + SessionManager.Instance.SessionId);
        Console.WriteLine("save folder: " + Application.persistentDataPath);
        Console.WriteLine("profile.dat: " + (File.Exists(Path.Combine(Application.persistentDataPath, "profile.dat")) ? "present" : "absent"));
        return 0;
    }
}
