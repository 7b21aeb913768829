using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 4 against the server stand-in (stubs/GameServer), on a port that no earlier test's request is still on its way to.</summary>
public class ServerTests : EngineTest
{
    [Fact]
    public void BootGetsASessionAndTheServedContentPostsEventsThenUsesTheCacheWithTheServerDown()
    {
        string served = Directory.CreateDirectory(World.SavePath("served")).FullName;
        File.WriteAllText(Path.Combine(served, "settings.dat"), "ai_winOddsBase>System.Single:0.25\n");
        File.WriteAllText(Path.Combine(served, "FrontEnd_en.txt"), "$Play|Set sail\n");
        File.WriteAllText(Path.Combine(served, "trailer.txt"), "trailer.example/new");
        string resources = World.SavePath("Resources"); // the table bundled with the game, and the key
        Directory.CreateDirectory(Path.Combine(resources, "StringTables"));
        File.WriteAllText(Path.Combine(resources, "StringTables", "FrontEnd_en.txt"), "$Play|Play\n");
        Directory.CreateDirectory(Path.Combine(resources, "Keys"));
        File.Copy(Path.Combine(Resources.Folder, "Keys", "pubkey.xml"), Path.Combine(resources, "Keys", "pubkey.xml"));
        Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", resources);
        string elsewhere = Environment.GetEnvironmentVariable("GAME_SERVER_URI");
        int port = World.FreePort();
        World.PointServerAt(port);
        try
        {
            using (new GameServer(port, served))
            {
                Launch();
                Assert.True(World.RunUntilAnswered(() => StringTableManager.Instance.GetText("$Play") == "Set sail"
                    && File.Exists(World.SavePath("trailer.txt")) && SessionManager.Instance.SessionId != 0));
                Assert.Equal(1, SessionManager.Instance.SessionId);
                Assert.Equal("trailer.example/new", Cached("trailer.txt"));

                GamePlayScene.Start();
                string events = Path.Combine(served, "events.log");
                Assert.True(World.RunUntilAnswered(() => GameSettings.Instance.AITreasureSettings.winOddsBase == 0.25f
                    && File.Exists(events)));
                Hashtable newGame = File.ReadLines(events).Select(line => (Hashtable)MiniJSON.jsonDecode(line))
                    .Single(e => (string)e["EventType"] == "NewGame");
                Assert.Equal(1.0, newGame["sessionid"]);
            }

            Engine.Reset(); // the next launch, with the server down
            Launch();
            Assert.True(World.RunUntilAnswered(() => StringTableManager.Instance.GetText("$Play") == "Set sail"));
            GamePlayScene.Start();
            Assert.True(World.RunUntilAnswered(() => GameSettings.Instance.AITreasureSettings.winOddsBase == 0.25f));
            Assert.Equal(0, SessionManager.Instance.SessionId);
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", null);
            Environment.SetEnvironmentVariable("GAME_SERVER_URI", elsewhere);
        }
    }

    /// <summary>LaunchGame into a front end that names one string table and has the main menu.</summary>
    static void Launch()
    {
        Engine.Scenes["FrontEnd"] = () =>
        {
            Scene.Make<StringTableManager>(null, s => s.stringTables = new List<string> { "FrontEnd" });
            Scene.Make<MainMenu>();
        };
        new GameObject("Boot").AddComponent<LaunchGame>();
        Engine.RunUntil(() => !GameStateManager.Instance.Loading, 5f);
    }

    static string Cached(string file)
    {
        return System.Text.Encoding.UTF8.GetString(Encryptor.DecryptBlock(File.ReadAllBytes(World.SavePath(file)), Encryptor.Key, Encryptor.IV));
    }
}
