/*
 * Runs the game's boot and gameplay against local HTTP servers. Served writes the files the server
 * hands out, plus a bundled string table and key in a resources folder named by an environment
 * variable. Each test points the game at a free port, starts a server there, launches the front
 * end and steps in real time until the expected text, cache file, setting or session appears.
 * OddServer answers every request with JSON chosen by the test, or with a result that is not
 * base64. It encrypts that JSON the same way the reply path expects: RSA to unwrap the request's
 * AES key, then AES-CBC.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Job 4 against the server stand-in (stubs/GameServer), on a port that no earlier test's request is still on its way to.</summary>
public class ServerTests : EngineTest
{
    [Fact]
    public void BootGetsASessionAndTheServedContentPostsEventsThenUsesTheCacheWithTheServerDown()
    {
        string served = Served();
        int port = World.FreePort();
        World.PointServerAt(port);
        using (new GameServer(port, served))
        {
            Launch();
            // Waits for the served $Play text, a cached trailer and a nonzero session id together.
            Assert.True(World.RunUntilAnswered(() => StringTableManager.Instance.GetText("$Play") == "Set sail"
                && File.Exists(World.SavePath("trailer.txt")) && SessionManager.Instance.SessionId != 0));
            Assert.Equal(1, SessionManager.Instance.SessionId);
            // Cached decrypts the saved trailer and compares it with the served text.
            Assert.Equal("trailer.example/new", Cached("trailer.txt"));

            GamePlayScene.Start();
            string events = Path.Combine(served, "events.log");
            Assert.True(World.RunUntilAnswered(() => GameSettings.Instance.AITreasureSettings.winOddsBase == 0.25f
                && File.Exists(events)));
            // Each line of events.log is one JSON event, and exactly one of them must be NewGame.
            Hashtable newGame = File.ReadLines(events).Select(line => (Hashtable)MiniJSON.jsonDecode(line))
                .Single(e => (string)e["EventType"] == "NewGame");
            // MiniJSON returns numbers as doubles, so session 1 shows up as 1.0.
            Assert.Equal(1.0, newGame["sessionid"]);
        }

        Engine.Reset(); // the next launch, with the server down
        Launch();
        Assert.True(World.RunUntilAnswered(() => StringTableManager.Instance.GetText("$Play") == "Set sail"));
        GamePlayScene.Start();
        Assert.True(World.RunUntilAnswered(() => GameSettings.Instance.AITreasureSettings.winOddsBase == 0.25f));
        // With no server there is no session, but the cached text and settings still load.
        Assert.Equal(0, SessionManager.Instance.SessionId);
    }

    [Fact]
    public void AnAnswerThatCannotBeReadFallsBackToTheCacheAndANewerFileThatFailedIsFetchedAgain()
    {
        string table = Path.Combine(Served(), "FrontEnd_en.txt");
        // The served table is dated an hour back, so the rewrite below gets a clearly later write
        // time and so a newer version.
        File.SetLastWriteTimeUtc(table, DateTime.UtcNow.AddHours(-1));
        Assert.True(LaunchAgainst(s => new GameServer(s, Path.GetDirectoryName(table)), "Set sail"));
        // A reply whose result is not base64 must leave the cached "Set sail" in use.
        Assert.True(LaunchAgainst(s => new OddServer(s, request => null), "Set sail")); // no base64 in the result

        File.WriteAllText(table, "$Play|Weigh anchor\n"); // newer, but its inline data fails to decrypt once
        // The version sent for the rewritten table is its write time in Unix seconds.
        long version = new DateTimeOffset(File.GetLastWriteTimeUtc(table)).ToUnixTimeSeconds();
        // Requests other than GetFile.do get an empty object. GetFile.do gets a fileversion that
        // echoes the request's sha1mac as its key and carries the newer version, with inline data
        // that fails to decrypt, so the cached text must stay.
        Assert.True(LaunchAgainst(s => new OddServer(s, request => !request.Url.AbsolutePath.EndsWith("GetFile.do") ? "{}"
            : "{\"fileversion\": {\"key\": \"" + request.QueryString["sha1mac"] + "\", \"version\": " + version + ", \"file_data\": \"AAAA\","
            + " \"codekey\": \"AAAAAAAAAAAAAAAAAAAAAA==\", \"codeiv\": \"AAAAAAAAAAAAAAAAAAAAAA==\", \"compressed\": 1}}"), "Set sail"));
        // The normal server then serves "Weigh anchor", so the failed newer version must be
        // fetched again.
        Assert.True(LaunchAgainst(s => new GameServer(s, Path.GetDirectoryName(table)), "Weigh anchor"));
    }

    [Fact]
    public void ServedSettingsWithDotDecimalsReadTheSameUnderACommaLocale()
    {
        string served = Served();
        CultureInfo before = CultureInfo.CurrentCulture;
        // The culture is a copy of the invariant culture that swaps the decimal and group
        // separators, so "0.25" would not read as a quarter under culture-aware parsing.
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        try
        {
            int port = World.FreePort();
            World.PointServerAt(port);
            using (new GameServer(port, served))
            {
                Launch();
                GamePlayScene.Start();
                // Waits until the setting moves off 0.5 and then requires exactly 0.25.
                Assert.True(World.RunUntilAnswered(() => GameSettings.Instance.AITreasureSettings.winOddsBase != 0.5f));
                Assert.Equal(0.25f, GameSettings.Instance.AITreasureSettings.winOddsBase);
            }
        }
        finally
        {
            // The culture is restored even when an assertion throws.
            CultureInfo.CurrentCulture = before;
        }
    }

    /// <summary>The files the server serves, in a folder it returns, and the table bundled with the game and the key as resources.</summary>
    static string Served()
    {
        string served = Directory.CreateDirectory(World.SavePath("served")).FullName;
        File.WriteAllText(Path.Combine(served, "settings.dat"), "ai_winOddsBase>System.Single:0.25\n");
        File.WriteAllText(Path.Combine(served, "FrontEnd_en.txt"), "$Play|Set sail\n");
        File.WriteAllText(Path.Combine(served, "trailer.txt"), "trailer.example/new");
        string resources = World.SavePath("Resources");
        Directory.CreateDirectory(Path.Combine(resources, "StringTables"));
        File.WriteAllText(Path.Combine(resources, "StringTables", "FrontEnd_en.txt"), "$Play|Play\n");
        Directory.CreateDirectory(Path.Combine(resources, "Keys"));
        File.Copy(Path.Combine(Resources.Folder, "Keys", "pubkey.xml"), Path.Combine(resources, "Keys", "pubkey.xml"));
        // Points the game at this resources folder; World.Reset clears the variable again.
        Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", resources);
        return served;
    }

    /// <summary>A new launch against the server that start makes on a port of its own; whether the front end's $Play then reads text.</summary>
    static bool LaunchAgainst(Func<int, IDisposable> start, string text)
    {
        int port = World.FreePort();
        World.PointServerAt(port);
        using (start(port))
        {
            Engine.Reset();
            Launch();
            // Reports whether $Play reaches text within RunUntilAnswered's ten seconds; the server
            // is disposed before the result is returned.
            return World.RunUntilAnswered(() => StringTableManager.Instance.GetText("$Play") == text);
        }
    }

    /// <summary>LaunchGame into a front end that names one string table and has the main menu.</summary>
    static void Launch()
    {
        Engine.Scenes["FrontEnd"] = () =>
        {
            // The front end holds a string table manager that lists only the FrontEnd table, plus
            // the main menu.
            Scene.Make<StringTableManager>(null, s => s.stringTables = new List<string> { "FrontEnd" });
            Scene.Make<MainMenu>();
        };
        new GameObject("Boot").AddComponent<LaunchGame>();
        Engine.RunUntil(() => !GameStateManager.Instance.Loading, 5f);
    }

    static string Cached(string file)
    {
        // Reads a file from the save folder, decrypts it with Encryptor's key and IV and reads the
        // result as UTF-8.
        return System.Text.Encoding.UTF8.GetString(Encryptor.DecryptBlock(File.ReadAllBytes(World.SavePath(file)), Encryptor.Key, Encryptor.IV));
    }
}

/// <summary>A server that answers every request with the JSON that reply gives for it, encrypted with the request's key as the
/// game's server does (stubs/GameServer); null answers with a result that is no base64.</summary>
sealed class OddServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();

    public OddServer(int port, Func<HttpListenerRequest, string> reply)
    {
        var rsa = RSA.Create();
        // The private key is read from privkey.xml in the test program's folder.
        rsa.FromXmlString(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "privkey.xml")));
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        // A background thread answers one request at a time until the listener is closed.
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string json = reply(context.Request), result = "not base64";
                    if (json != null)
                    {
                        using Aes aes = Aes.Create();
                        // The request's key parameter is an AES key encrypted with RSA and PKCS#1
                        // padding, and the iv parameter is used as is.
                        aes.Key = rsa.Decrypt(Convert.FromBase64String(context.Request.QueryString["key"]), RSAEncryptionPadding.Pkcs1);
                        result = Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(json), Convert.FromBase64String(context.Request.QueryString["iv"])));
                    }
                    // The answer is always wrapped as a JSON object with a single result string.
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"result\": \"" + result + "\"}"));
                    context.Response.Close();
                }
            }
            catch (Exception) { } // closed
        }) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Closing the listener makes GetContext throw, which ends the answering thread.
    /// </summary>
    public void Dispose() { listener.Close(); }
}
