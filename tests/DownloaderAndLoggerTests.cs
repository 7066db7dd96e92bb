using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DownloaderAndLoggerTests : EngineTest
{
    /// <summary>
    /// Turns a name in the test directory into an absolute file URL, so downloads read local files.
    /// </summary>
    string Url(string name)
    {
        return new Uri(Path.Combine(dir, name)).AbsoluteUri;
    }

    [Fact]
    public void J7_DownloadsStartOneAFrameRefuseARunningUrlAndCallBackWithTheWww()
    {
        File.WriteAllText(Path.Combine(dir, "a.txt"), "first");
        File.WriteAllText(Path.Combine(dir, "b.txt"), "second");
        string a = null, b = null;
        GMADownloader downloader = GMADownloader.Instance();
        GMADownloader.ProgressProvider progress = downloader.Download(Url("a.txt"), r => a = ((WWW)r).text);
        downloader.Download(Url("b.txt"), r => b = ((WWW)r).text);
        // Download only queues. The first frame starts a, while b waits for a later frame.
        Assert.False(downloader.FileIsDownloading(Url("a.txt")));

        Host.Frame(FrameTime);
        Assert.True(downloader.FileIsDownloading(Url("a.txt")));
        Assert.False(downloader.FileIsDownloading(Url("b.txt")));
        // Asking again for a URL that is running gives null instead of a progress provider.
        Assert.Null(downloader.Download(Url("a.txt"), r => { }));

        Until(() => a != null && b != null);
        Assert.Equal("first", a);
        Assert.Equal("second", b);
        // The provider returned for a reads 1 once a is done.
        Assert.Equal(1, progress());
        Assert.False(downloader.FileIsDownloading(Url("a.txt")));

        // A URL with spaces around it is fetched trimmed and can be fetched again once done.
        string padded = " " + Url("a.txt") + " ";
        a = null;
        downloader.Download(padded, r => a = ((WWW)r).text);
        Until(() => a != null);
        Assert.False(downloader.FileIsDownloading(padded));
        Assert.NotNull(downloader.Download(padded, r => { }));
    }

    [Fact]
    public void AFailedDownloadIsRetriedASecondLaterAndCanStillFinish()
    {
        new GameObject("Log").AddComponent<GMALogger>();
        string text = null;
        bool failed = false;
        GMADownloader.Instance().Download(Url("late.txt"), r => text = ((WWW)r).text, r => failed = true);
        Until(() => Output.Contains("1 error:"));
        File.WriteAllText(Path.Combine(dir, "late.txt"), "late");
        // Until must take more than one second's worth of frames, so the retry waited a second. It
        // succeeded, so the failure callback never ran.
        Assert.True(Until(() => text != null) > 1 / FrameTime);
        Assert.Equal("late", text);
        Assert.False(failed);
    }

    [Fact]
    public void J8_LoggerWritesPrefixedLinesOnItsConsoleAndLaterCopiesDestroyThemselves()
    {
        GameObject go = new GameObject("Console");
        Text console = go.AddComponent<Text>();
        go.AddComponent<GMALogger>().console = console;
        GMALogger.Log("a");
        GMALogger.LogWarning("b");
        GMALogger.LogError("c");
        // Each message ends with a newline, warnings are prefixed with !!!!! and errors with
        // ?????.
        Assert.Equal("a\n!!!!!b\n?????c\n", console.text);

        GameObject copy = new GameObject("Copy");
        copy.AddComponent<GMALogger>();
        // The second GMALogger destroys its object at once, so copy compares equal to null and
        // later lines still go to the first console.
        Assert.True(copy == null);
        GMALogger.Log("d");
        Assert.EndsWith("c\nd\n", console.text);
        GMALogger.Clear();
        Assert.Equal(string.Empty, console.text);
    }

    [Fact]
    public void LoggerIsSilentWithNoLoggerAndWhenDisabled()
    {
        // With no logger yet, this must neither throw nor write anything.
        GMALogger.Log("no logger");
        GameObject go = new GameObject("Console");
        Text console = go.AddComponent<Text>();
        GMALogger logger = go.AddComponent<GMALogger>();
        logger.console = console;
        logger.disable = true;
        GMALogger.LogError("disabled");
        Assert.Equal(string.Empty, console.text);
        // A disabled logger writes nothing to its console or to the output.
        Assert.Equal(string.Empty, Output);
    }
}
