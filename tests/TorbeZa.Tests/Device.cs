using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.AspNetCore.Builder;
using RewardsServer;

namespace TorbeZa.Tests;

/// <summary>
/// The rewards server stand-in, started in this process on a free loopback port with a fresh
/// copy of the seed.
/// </summary>
public sealed class Rewards : IDisposable
{
    readonly WebApplication server;

    public Rewards()
    {
        Store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
        server = Server.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" }, Store);
        server.StartAsync().GetAwaiter().GetResult();
        Url = server.Urls.First();
    }

    public Store Store { get; }
    public string Url { get; }

    public void Dispose() => server.StopAsync().GetAwaiter().GetResult();
}

/// <summary>
/// The Android head started as the launcher starts it, in its own process with its own data
/// folder, driven through the screen's commands.
/// </summary>
public sealed class Phone : IDisposable
{
    public const string RapidCity = "44.0805,-103.2310";
    readonly Process process;
    readonly BlockingCollection<string> lines = new();

    public Phone(string apiUrl, string gps = RapidCity, string home = null, string culture = null)
    {
        Home = home ?? Directory.CreateTempSubdirectory("torbeza").FullName;
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "TorbeZaDroid.dll"))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
        };
        start.Environment["HOME"] = Home;
        start.Environment["TORBEZA_API_URL"] = apiUrl + "/MyPRAPI";
        start.Environment["TORBEZA_GEOCODER_URL"] = apiUrl;
        start.Environment["TORBEZA_GPS"] = gps;
        if (culture != null)
            start.Environment["LC_ALL"] = culture;
        process = Process.Start(start);
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); else lines.CompleteAdding(); };
        process.BeginOutputReadLine();
        Screen = Read();
    }

    public string Home { get; }
    public string Screen { get; private set; }

    public string File(string name) => System.IO.File.ReadAllText(Path.Combine(Home, "Documents", name));

    /// <summary>
    /// Types the commands one by one; answers the screen shown after the last.
    /// </summary>
    public string Do(params string[] commands)
    {
        foreach (var command in commands)
        {
            process.StandardInput.WriteLine(command);
            Screen = Read();
        }
        return Screen;
    }

    string Read()
    {
        var screen = new List<string>();
        string line;
        while (lines.TryTake(out line, TimeSpan.FromSeconds(60)) && line != "")
            screen.Add(line);
        // The screen prints an exception that reached it behind "! ".
        Xunit.Assert.DoesNotContain(screen, l => l.StartsWith("! "));
        return string.Join("\n", screen);
    }

    public void Dispose()
    {
        process.StandardInput.Close();
        if (!process.WaitForExit(30000))
            process.Kill();
    }
}
