// Shared by the tests: the stand-in server on a free port, and the game driven from its start
// through Scenes.cs with the clicks, typing and keys of Program.cs.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the node server found under stubs/server, reads back the URL it prints, and kills the
/// process on Dispose or when the test process exits.
/// </summary>
public sealed class Server : IDisposable
{
    /// <summary>
    /// One instance with a TOKEN_TTL of 3600 is used by every helper that is given no server of its
    /// own.
    /// </summary>
    public static readonly Server Shared = new Server(3600);
    /// <summary>
    /// A single client serves the requests of every Server instance.
    /// </summary>
    static readonly HttpClient http = new HttpClient();
    readonly Process process;
    public readonly string Url;

    public Server(int tokenTtl)
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "stubs/server/server.js"))) dir = Path.GetDirectoryName(dir);
        var info = new ProcessStartInfo("node", "server.js") { WorkingDirectory = Path.Combine(dir, "stubs/server"), RedirectStandardOutput = true };
        // PORT 0 leaves the port choice to the server, so the URL has to be read from its output.
        info.Environment["PORT"] = "0";
        info.Environment["TOKEN_TTL"] = tokenTtl.ToString();
        process = Process.Start(info);
        string line = process.StandardOutput.ReadLine();
        Url = line.Substring(line.IndexOf("http"));
        // Covers Shared too, which no test disposes itself.
        AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
    }

    public void Dispose()
    {
        // The check lets Dispose run twice, once directly and once at process exit, without
        // killing an ended process.
        if (!process.HasExited) process.Kill();
    }

    /// <summary>
    /// Synchronous; path is appended to Url as is, and every request, GET included, carries a JSON
    /// body, "{}" by default.
    /// </summary>
    public string Send(HttpMethod method, string path, string token = null, string json = "{}")
    {
        var request = new HttpRequestMessage(method, Url + path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        if (token != null) request.Headers.Add("Authorization", "Bearer " + token);
        // The status code is not checked, so an error body comes back like any other.
        return http.Send(request).Content.ReadAsStringAsync().Result;
    }

    /// <summary>A new account made through the API; gives its account number and token.</summary>
    public (string acnumber, string token) NewAccount()
    {
        // A fresh 32-hex-digit email each call keeps registrations from colliding; the password
        // matches Login's default.
        string answer = Send(HttpMethod.Post, "api/users/register", null,
            "{\"mobile\":\"9876543210\",\"email\":\"" + Guid.NewGuid().ToString("N") + "@x.io\",\"password\":\"secret1\",\"deviceId\":\"tests\"}");
        string token = Regex.Match(answer, "\"accessToken\":\"(\\w+)\"").Groups[1].Value;
        // The profile is read with the new token to get the account number.
        return (Regex.Match(Send(HttpMethod.Get, "api/users/profile", token), "\"acnumber\":\"(\\w+)\"").Groups[1].Value, token);
    }
}

public static class Game
{
    public static void Start(Server server = null)
    {
        Player.Reset();
        // The server URL is set before the first scene is loaded.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", (server ?? Server.Shared).Url);
        Scenes.Register();
        SceneManager.LoadScene("Splash");
        Player.Frame();
    }

    public static void ToDash(Server server = null)
    {
        Start(server);
        Assert.True(Until(() => Player.scene == "Dash"));
        // A further tenth of a second on Dash before the caller acts.
        Player.Run(0.1f);
    }

    /// <summary>From the start to the dashboard of a new account, logged in through the login page.</summary>
    public static (string acnumber, string token) LoggedIn(Server server = null)
    {
        ToDash(server);
        var account = (server ?? Server.Shared).NewAccount();
        Login(account.acnumber);
        // Both texts must match: 1000 coins and the new account number.
        Assert.True(Until(() => Text("coinsText") == "1000" && Text("loggedIDText") == account.acnumber));
        return account;
    }

    public static void Login(string acnumber, string password = "secret1")
    {
        Program.Type("accountInput", acnumber);
        Program.Type("passwordInput", password);
        Click("enterButton");
    }

    public static void Play(string choice)
    {
        Click(choice);
        Click("playButton");
        // Shows is checked before Text, so Text is not called while winningCoinsText cannot be
        // found.
        Assert.True(Until(() => Player.scene == "FunTarget" && Shows("winningCoinsText") && Text("winningCoinsText") != ""));
    }

    /// <summary>A tap, then a frame, as a user never taps twice within one frame.</summary>
    public static void Click(string path)
    {
        Program.Click(path);
        Player.Frame();
    }

    public static bool Until(Func<bool> done, float seconds = 10f) => Player.RunUntil(done, seconds);

    public static string Text(string path)
    {
        GameObject go = Program.Find(path);
        // Falls back from Text to TMP_Text to InputField; shownText gives masked fields as
        // asterisks.
        return go.GetComponent<Text>()?.text ?? go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<InputField>().shownText;
    }

    public static bool Shows(string path)
    {
        // A missing object surfaces as InvalidOperationException from Find and reads as false.
        try { return Program.Find(path) != null; }
        catch (InvalidOperationException) { return false; }
    }

    public static bool Logged(string part)
    {
        // Holds Player.log's lock during the scan; a substring match in any line counts.
        lock (Player.log) return Player.log.Any(line => line.Contains(part));
    }

    /// <summary>
    /// True only for a root named Toast whose Text equals text exactly.
    /// </summary>
    public static bool Toast(string text) => Player.Roots.Any(r => r.name == "Toast" && r.GetComponent<Text>().text == text);
}
