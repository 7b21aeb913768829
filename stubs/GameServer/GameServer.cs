// Stand-in for the game's server (plain stand-in, its own small program). It answers the three
// requests the game sends, in the protocol that SecureRequest and ContentManager read:
// - each URL carries an AES key, RSA-encrypted with Resources Keys/pubkey, which this stand-in's
//   private key (privkey.xml) opens; a post with encryptpostdata=1 is encrypted with that key;
// - every answer is {"result": ...}, its JSON encrypted with that key, in base64;
// - Session: begin_session gives a new session id, end_session is accepted;
// - LogEvent: the event is printed and added to FOLDER/events.log, one line each;
// - GetFile: a file in FOLDER, zlib-compressed and encrypted with keys of its own, with its version
//   (its last write time, in seconds), or only the version when the client's is not older.
// Usage: dotnet run --project stubs/GameServer -- PORT FOLDER
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

public sealed class GameServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly RSA rsa = RSA.Create();
    readonly string folder;
    int lastSessionId;

    public static void Main(string[] args)
    {
        using (new GameServer(int.Parse(args[0]), args[1]))
        {
            Console.WriteLine("Game server stand-in on port " + args[0] + ", files in " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public GameServer(int port, string folder)
    {
        this.folder = folder;
        rsa.FromXmlString(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "privkey.xml")));
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Dispose() { listener.Close(); }

    void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; } // closed
            try { Answer(context.Request, context.Response); }
            catch (Exception e)
            {
                Console.WriteLine(context.Request.Url.AbsolutePath + ": " + e.Message);
                context.Response.StatusCode = 400;
            }
            context.Response.Close();
        }
    }

    void Answer(HttpListenerRequest request, HttpListenerResponse response)
    {
        NameValueCollection query = request.QueryString;
        byte[] key = rsa.Decrypt(Convert.FromBase64String(query["key"]), RSAEncryptionPadding.Pkcs1);
        byte[] iv = Convert.FromBase64String(query["iv"]);
        using Aes aes = Aes(key);
        string post;
        using (var reader = new StreamReader(request.InputStream)) post = HttpUtility.ParseQueryString(reader.ReadToEnd())["json_post"];
        if (query["encryptpostdata"] == "1") post = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(post), iv));

        object result;
        switch (Path.GetFileNameWithoutExtension(request.Url.AbsolutePath))
        {
            case "Session": result = Session(JsonDocument.Parse(post).RootElement.GetProperty("session")); break;
            case "LogEvent": result = LogEvent(post); break;
            case "GetFile": result = GetFile(JsonDocument.Parse(post).RootElement.GetProperty("file"), query["sha1mac"]); break;
            default: response.StatusCode = 404; return;
        }
        byte[] json = JsonSerializer.SerializeToUtf8Bytes(result);
        byte[] body = JsonSerializer.SerializeToUtf8Bytes(new { result = Convert.ToBase64String(aes.EncryptCbc(json, iv)) });
        response.ContentType = "application/json";
        response.OutputStream.Write(body, 0, body.Length);
    }

    object Session(JsonElement session)
    {
        string id;
        if (session.GetProperty("command").GetString() == "begin_session")
            id = Interlocked.Increment(ref lastSessionId).ToString();
        else
            id = session.GetProperty("session_id").GetString();
        Console.WriteLine("Session " + session.GetProperty("command").GetString() + " " + id);
        return new { session = new { session_id = id } };
    }

    object LogEvent(string json)
    {
        Console.WriteLine("LogEvent " + json);
        lock (this) File.AppendAllText(Path.Combine(folder, "events.log"), json + "\n");
        return new { };
    }

    object GetFile(JsonElement file, string sha1mac)
    {
        string name = file.GetProperty("filename").GetString();
        string path = Path.Combine(folder, Path.GetFileName(name));
        int clientVersion = file.GetProperty("version").GetInt32();
        int version = File.Exists(path) ? (int)new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeSeconds() : 0;
        Console.WriteLine("GetFile " + name + " " + clientVersion + " -> " + version);
        var answer = new Dictionary<string, object> { { "key", sha1mac }, { "version", version } };
        if (version > clientVersion)
        {
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal)) zlib.Write(File.ReadAllBytes(path));
            using (Aes aes = Aes(null))
            {
                answer["file_data"] = Convert.ToBase64String(aes.EncryptCbc(compressed.ToArray(), aes.IV));
                answer["codekey"] = Convert.ToBase64String(aes.Key);
                answer["codeiv"] = Convert.ToBase64String(aes.IV);
            }
            answer["compressed"] = 1;
        }
        return new { fileversion = answer };
    }

    /// <summary>AES-128 with the key given, or a new key and IV.</summary>
    static Aes Aes(byte[] key)
    {
        Aes aes = System.Security.Cryptography.Aes.Create();
        aes.KeySize = 128;
        if (key != null) aes.Key = key;
        return aes;
    }
}
