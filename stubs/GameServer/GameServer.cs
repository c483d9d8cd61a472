// Stand-in for the game's server and its sign-in service, which can't be had here: a small
// HttpListener on 127.0.0.1 that answers the launcher's calls (the latest versions, the maintenance
// flag, game.zip and launcher.zip from a folder) and signs in the accounts it was started with.
// Usage: GameServer <port> <game version> <launcher version> <maintenance: true|false> <folder> <account:password>...
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public class GameServer
{
    public readonly string address;
    public string gameVersion;
    public string launcherVersion;
    public bool maintenance;
    readonly string folder;
    readonly Dictionary<string, string> accounts = new Dictionary<string, string>();
    readonly HttpListener listener = new HttpListener();

    public GameServer(string[] args)
    {
        address = $"http://127.0.0.1:{args[0]}/";
        gameVersion = args[1];
        launcherVersion = args[2];
        maintenance = bool.Parse(args[3]);
        folder = args[4];
        foreach (var pair in args[5..])
        {
            var accountPassword = pair.Split(':', 2);
            accounts[accountPassword[0]] = accountPassword[1];
        }
        listener.Prefixes.Add(address);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                Task.Run(() => Answer(context));
            }
        }) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
        Console.WriteLine("Game server on " + new GameServer(args).address);
        Thread.Sleep(Timeout.Infinite);
    }

    void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        try
        {
            var body = request.HttpMethod == "POST" ? JsonNode.Parse(request.InputStream) : null;
            switch (request.HttpMethod + " " + request.Url.AbsolutePath)
            {
                case "POST /api/game/v1/check_update":
                    Write(response, Version(body, gameVersion, "game.zip"));
                    break;
                case "POST /api/game/v1/check_version_launcher":
                    Write(response, Version(body, launcherVersion, "launcher.zip"));
                    break;
                case "POST /api/authenticate1":
                    Write(response, LogIn(body));
                    break;
                case "GET /game.zip" or "HEAD /game.zip" or "GET /launcher.zip" or "HEAD /launcher.zip":
                    var file = new FileInfo(Path.Combine(folder, request.Url.AbsolutePath.TrimStart('/')));
                    if (!file.Exists)
                        goto default;
                    response.ContentLength64 = file.Length;
                    if (request.HttpMethod == "GET")
                        using (var stream = file.OpenRead())
                            stream.CopyTo(response.OutputStream);
                    break;
                default:
                    response.StatusCode = 404;
                    break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            response.StatusCode = 500;
        }
        response.Close();
    }

    // A download link only when the version sent isn't the latest.
    JsonObject Version(JsonNode entity, string latest, string file) => new JsonObject
    {
        ["version"] = latest,
        ["maintenance"] = maintenance,
        ["linkDownload"] = (string)entity["version"] == latest ? "" : address + file,
    };

    JsonObject LogIn(JsonNode dto)
    {
        var account = (string)dto["account"];
        if (string.IsNullOrEmpty(account))
            return Error(400, "The account is empty.");
        if (!accounts.TryGetValue(account, out var password) || password != (string)dto["password"])
            return Error(401, "The account or the password is wrong.");
        return new JsonObject { ["id_token"] = Guid.NewGuid().ToString("N"), ["status"] = "OK" };
    }

    static JsonObject Error(int code, string detail) => new JsonObject { ["isError"] = true, ["errorCode"] = code, ["detail"] = detail };

    static void Write(HttpListenerResponse response, JsonObject json)
    {
        var bytes = Encoding.UTF8.GetBytes(json.ToJsonString());
        response.ContentType = "application/json";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
    }
}
