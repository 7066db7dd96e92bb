using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in is one static world: tests take it in turn.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a new player would: nothing left of the last one, a new data folder, the console
/// captured. The game runs in the example's scenes, on an ads server in a temporary folder.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected const float FrameTime = 1 / 30f;
    protected readonly string dir = Directory.CreateTempSubdirectory().FullName;
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected EngineTest()
    {
        Clear();
        Application.persistentDataPath = Path.Combine(dir, "data");
        Application.bundleIdentifier = "com.example.game";
        Screen.width = 1080;
        Screen.height = 1920;
        Console.SetOut(output);
    }

    public void Dispose()
    {
        Clear();
        Console.SetOut(console);
        Directory.Delete(dir, true);
    }

    /// <summary>What a quit player leaves: no objects, scenes or queued downloads; the data folder stays.</summary>
    protected static void Clear()
    {
        foreach (Transform t in Object.FindObjectsOfType<Transform>())
            if (t != null)
                Object.DestroyImmediate(t.root.gameObject);
        ((Queue)typeof(GMADownloader).GetField("queue", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        Host.scenes.Clear();
        Host.quitAsked = false;
        typeof(Application).GetProperty("loadedLevel").SetValue(null, -1);
        Time.timeScale = 1;
    }

    protected string Output
    {
        get { return output.ToString(); }
    }

    protected int Count(string text)
    {
        return Output.Split(text).Length - 1;
    }

    protected static void Frames(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / FrameTime); i++)
            Host.Frame(FrameTime);
    }

    /// <summary>Steps frames, paced for the downloads' threads, until done or 10 s have passed; returns the frames.</summary>
    protected static int Until(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        int frames = 0;
        for (; !done() && watch.Elapsed.TotalSeconds < 10; frames++)
        {
            Host.Frame(FrameTime);
            Thread.Sleep(2);
        }
        Assert.True(done());
        return frames;
    }

    /// <summary>
    /// An ads server with these META keys over a few defaults (no own ad, no ads on load), and the
    /// placeholder images and video; returns its file:// URL.
    /// </summary>
    protected string Serve(params string[] keys)
    {
        string server = Path.Combine(dir, "server");
        string assets = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(assets, "stubs", "ads-server")))
            assets = Path.GetDirectoryName(assets);
        foreach (string folder in new[] { "settings", "vertical", "horizontal", "video" })
        {
            Directory.CreateDirectory(Path.Combine(server, folder));
            if (folder != "settings")
                File.Copy(Path.Combine(assets, "stubs", "ads-server", folder, "com.example.game"), Path.Combine(server, folder, "com.example.game"), true);
        }
        var meta = new Dictionary<string, string>
        {
            ["USEUNITYADS"] = "1", ["TOPBANNERIDANDROID"] = "top-id", ["LARGEBANNERIDANDROID"] = "large-id",
            ["SHOWADSONLOAD"] = "0", ["OWNADCHANCE"] = "0", ["GAMEURL"] = "https://store.example/game",
        };
        for (int i = 0; i < keys.Length; i += 2)
            meta[keys[i]] = keys[i + 1];
        File.WriteAllText(Path.Combine(server, "settings", "com.example.game"),
            "<SETTINGS><META>" + string.Concat(meta.Select(kv => "<" + kv.Key + ">" + kv.Value + "</" + kv.Key + ">")) + "</META></SETTINGS>");
        return new Uri(server).AbsoluteUri + "/";
    }

    /// <summary>Starts the game in its menu on this server and waits for the settings to be applied.</summary>
    protected void Boot(string server)
    {
        int applied = Count("Applying settings");
        Program.AddScenes(server);
        Load(0);
        Until(() => Count("Applying settings") > applied);
    }

    /// <summary>Boot, then waits for the own ad's video to be fetched into its player.</summary>
    protected void BootWithOwnAd(string server)
    {
        int loaded = Count("Loading to player");
        Boot(server);
        Until(() => Count("Loading to player") > loaded);
    }

    protected static AdsController Ads
    {
        get { return Object.FindObjectOfType<AdsController>(); }
    }

    protected static VideoAds VideoAds
    {
        get { return Object.FindObjectOfType<VideoAds>(); }
    }

    protected static void Load(int level)
    {
        Application.LoadLevel(level);
        Host.Frame(FrameTime);
    }
}
