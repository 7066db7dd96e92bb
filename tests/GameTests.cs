/*
 * Plays the game's scenes through the host: the start menu, level select, loading screen, timed
 * level, resizer, video player, image test and Unity Ads example. Each is checked by the scene
 * index loaded, the UI state or the log. Scene changes take effect on the next frame, so a frame
 * always runs before loadedLevel is read. The indexes in use are 0 for the start menu, 1 for level
 * select, 2 for the loading screen, 3 for the level and 4 for the image test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class GameTests : EngineTest
{
    /// <summary>
    /// Holds Escape for exactly one frame, then lifts it so later frames do not see it again.
    /// </summary>
    static void Escape()
    {
        Host.keys.Add(KeyCode.Escape);
        Host.Frame(FrameTime);
        Host.keys.Clear();
    }

    [Fact]
    public void J9_StartMenuOpensScenesAndLinksAndEscapeQuitsAfterTheRewardedVideo()
    {
        Boot(Serve());
        Object.FindObjectOfType<GoToURL>().Go();
        Object.FindObjectOfType<GoToURL>().Go2();
        Assert.Contains("OpenURL https://store.example/apps/com.example.game\n", Output);
        Assert.Contains("OpenURL https://store.example/developer/example\n", Output);

        // Escape on the start menu plays the rewarded video first and then asks to quit.
        Escape();
        Assert.Contains("[Unity Ads] rewardedVideoZone", Output);
        Assert.True(Host.quitAsked);

        Object.FindObjectOfType<StartController>().NewStart();
        Host.Frame(FrameTime);
        Assert.Equal(1, Application.loadedLevel);
        // Opening by the name "Level" lands on index 3.
        Object.FindObjectOfType<OpenScene>().Open("Level");
        Host.Frame(FrameTime);
        Assert.Equal(3, Application.loadedLevel);
        Object.FindObjectOfType<OpenScene>().Open(0);
        Host.Frame(FrameTime);
        Assert.Equal(0, Application.loadedLevel);
    }

    [Fact]
    public void J10_LevelSelectOpensTheSavedLevelsAndTheRewardedVideoUnlocksOneMore()
    {
        Boot(Serve());
        // A saved lvl of 1 opens buttons 0 and 1, while button 2 stays locked with the lock
        // sprite.
        PlayerPrefs.SetInt("lvl", 1);
        Load(1);
        Host.Frame(FrameTime);
        SelectLevel select = Object.FindObjectOfType<SelectLevel>();
        Assert.Equal(new[] { true, true, false }, select.buttonLevel.Select(b => b.interactable));
        Assert.Equal(new[] { select.opLvl, select.opLvl, select.lockLvl }, select.bLvl.Select(i => i.sprite));

        // Function unlocks the next level: button 2 becomes interactable, gets the open sprite,
        // and lvl is saved as 2.
        select.Function();
        Assert.True(select.buttonLevel[2].interactable);
        Assert.Same(select.opLvl, select.bLvl[2].sprite);
        Assert.Equal(2, PlayerPrefs.GetInt("lvl"));

        Escape();
        Assert.Equal(0, Application.loadedLevel);
        Load(1);
        // OpenLevel loads scene 2, the loading screen.
        Object.FindObjectOfType<SelectLevel>().OpenLevel();
        Host.Frame(FrameTime);
        Assert.Equal(2, Application.loadedLevel);
    }

    [Fact]
    public void LevelSelectWithNothingSavedOpensTheFirstAndWithMoreThanThereAreOpensAll()
    {
        Boot(Serve());
        Load(1);
        Host.Frame(FrameTime);
        Assert.Equal(new[] { true, false, false }, Object.FindObjectOfType<SelectLevel>().buttonLevel.Select(b => b.interactable));

        // A lvl of 7 is more than the three buttons, yet all open and no error is logged for the
        // levels past the list.
        PlayerPrefs.SetInt("lvl", 7);
        Load(1);
        Host.Frame(FrameTime);
        Assert.All(Object.FindObjectOfType<SelectLevel>().buttonLevel, b => Assert.True(b.interactable));
        Assert.DoesNotContain("Error:", Output);
    }

    [Fact]
    public void J11_LoadingScreenOpensItsScene()
    {
        Boot(Serve());
        Load(2);
        Host.Frame(FrameTime);
        Assert.Equal(3, Application.loadedLevel);
    }

    [Fact]
    public void J12_TimerCountsDownEndsOnceWithTheInterstitialAndContinueAddsTime()
    {
        Boot(Serve());
        Load(3);
        Timer timer = Object.FindObjectOfType<Timer>();
        // The count starts at 20, so 15 seconds in it reads 5, already in the alert colour.
        Frames(15);
        Assert.Equal("5", timer.lblTimer.text);
        Assert.Equal(timer.alertColor, timer.lblTimer.color);
        // Past 20 seconds the menu opens and the interstitial shows once. Another second adds no
        // second one.
        Frames(5.1f);
        Assert.True(timer.menu.activeSelf);
        Assert.Equal(1, Count("[Unity Ads] defaultZone"));
        Frames(1);
        Assert.Equal(1, Count("[Unity Ads] defaultZone"));

        // Continue adds 20 seconds to a count near 0, so one second later the label reads 19.
        timer.Continue();
        Assert.False(timer.menu.activeSelf);
        Frames(1);
        Assert.Equal("19", timer.lblTimer.text);
    }

    [Fact]
    public void TimerRoundsToTheNearestSecondAndTurnsToTheAlertColourUnderTen()
    {
        Boot(Serve());
        Load(3);
        Timer timer = Object.FindObjectOfType<Timer>();
        // Set one frame ahead, the count reads 10.4 after the frame and rounds to 10 in the normal
        // colour. 9.6 also rounds to 10, but it is under ten, so the alert colour shows.
        timer.timer = 10.4f + FrameTime;
        Host.Frame(FrameTime);
        Assert.Equal("10", timer.lblTimer.text);
        Assert.Equal(timer.normalColor, timer.lblTimer.color);
        timer.timer = 9.6f + FrameTime;
        Host.Frame(FrameTime);
        Assert.Equal("10", timer.lblTimer.text);
        Assert.Equal(timer.alertColor, timer.lblTimer.color);
    }

    [Fact]
    public void J13_ResizerSizesItsRectAround1080x1920AndTurnsItInPortrait()
    {
        // The object stays inactive until rt is assigned, so the Resizer sizes with rt already
        // set.
        RectTransform Fit(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
            GameObject go = new GameObject("Plane");
            go.SetActive(false);
            RectTransform rt = go.AddComponent<RectTransform>();
            go.AddComponent<Resizer>().rt = rt;
            go.SetActive(true);
            return rt;
        }

        // Portrait 1080x2160 turns the rect by -90 degrees. The expected heights are half a pixel
        // over the width-scaled size: 1920·1080/2160 = 960 gives 960.5, and 1080·1080/1920 = 607.5
        // gives 608.
        RectTransform tall = Fit(1080, 2160);
        Assert.Equal(Quaternion.Euler(0, 0, -90), tall.rotation);
        Assert.Equal(new Vector2(1920, 960.5f), tall.sizeDelta);
        RectTransform wide = Fit(1920, 1080);
        Assert.Equal(Quaternion.Euler(0, 0, 0), wide.rotation);
        Assert.Equal(1080, wide.sizeDelta.x);
        Assert.Equal(608, wide.sizeDelta.y, 2);
    }

    [Fact]
    public void J14_VideoPlayerPlaysTheFileOnItsPlaneAndCallsItsHandlersWithTheFileName()
    {
        Boot(Serve());
        VideoPlayer player = VideoPlayer.Instance();
        string file = "file://" + Path.Combine(dir, "server", "video", "com.example.game");
        List<string> calls = new List<string>();
        player.onReadyHandlers = f => calls.Add("ready " + f);
        player.onFirstFrameReadyHandlers = f => calls.Add("first frame " + f);
        player.onEndHandlers = f => calls.Add("end " + f);

        // Stop hides the video plane, and Load shows it again.
        player.Stop();
        Assert.False(player.videoPlane.enabled);
        player.Load(file);
        Assert.True(player.videoPlane.enabled);
        player.Play();
        Frames(2);
        // Pause returns the position in milliseconds, about 2000 after two seconds of play, and
        // hides the plane.
        Assert.InRange(player.Pause(), 1950, 2050);
        Assert.False(player.videoPlane.enabled);
        Frames(1);
        player.Resume();
        // By the resume, ready and first frame have each been reported once with the file name.
        Assert.Equal(new[] { "ready " + file, "first frame " + file }, calls);
        // Two seconds played plus 3.1 more reach the end, which calls the end handler.
        Frames(3.1f);
        Assert.Equal("end " + file, calls.Last());
        Assert.Equal(1920, player.GetVideoWidth());
    }

    [Fact]
    public void J15_ImageTestShowsTheImageAtItsUrl()
    {
        // The served vertical PNG becomes the body of the HTTP answer below.
        byte[] png = File.ReadAllBytes(Path.Combine(new Uri(Serve()).LocalPath, "vertical", "com.example.game"));
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Through http_proxy, the image request goes to this listener instead of the ad host.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        string request = null;
        Task.Run(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream);
                request = reader.ReadLine();
                // Reads and drops the headers up to the blank line that ends them.
                while (reader.ReadLine() != string.Empty) { }
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + png.Length + "\r\nConnection: close\r\n\r\n"));
                stream.Write(png);
            }
        });
        Program.AddScenes(string.Empty);
        Load(4);
        SpriteRenderer renderer = Object.FindObjectOfType<SpriteRenderer>();
        Until(() => renderer.sprite != null);
        listener.Stop();
        // Through the proxy, the request line carries the full URL of the ad host.
        Assert.Equal("GET http://ads.example/get/ads/ HTTP/1.1", request);
        // 270x480 is the PNG's own size, read by LoadImage when the sprite was made.
        Assert.Equal("270x480", renderer.sprite.ToString());
    }

    [Fact]
    public void J16_UnityAdsExampleInitialisesUnityAdsFromTheSettingsResource()
    {
        new GameObject("UnityAdsExample").AddComponent<UnityAdsExample>();
        // One frame runs the example's start-up, and its single log line must be the whole output.
        Host.Frame(FrameTime);
        UnityAdsSettings settings = (UnityAdsSettings)Resources.Load("UnityAdsSettings");
        Assert.Equal("Unity Ads initialized for game " + settings.androidGameId + " in test mode\n", Output);
    }
}
