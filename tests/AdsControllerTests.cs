/*
 * Tests the ad controller end to end by booting the game with settings served as key and value
 * pairs, then driving frames and calls. Results are read from the shared Ads and VideoAds objects
 * and from the captured log Output. Many asserts count log lines, so a count is taken before a
 * step whenever earlier runs in the same test may already have logged that line. Clear ends one
 * run before the next Boot or AddScenes. The second run of a test checks what survives that: the
 * stored switches, the saved settings file and the cached image.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class AdsControllerTests : EngineTest
{
    [Fact]
    public void J1_RemoteSettingsAreAppliedCachedStoredAndRestoredAtTheNextStart()
    {
        // The top banner id and OWNADCHANCE 30 are taken as served, SHOWADS 1,0 becomes one bool
        // per comma-separated flag, and ADERTIME 4 is expected to read back as 10, not 4.
        Boot(Serve("TOPBANNERIDANDROID", "remote-top", "SHOWADSONLOAD", "0", "SHOWADS", "1,0", "ADERTIME", "4", "OWNADCHANCE", "30"));
        Assert.Equal("remote-top", Ads.topBannerUnitIdAndroid);
        Assert.Equal(new List<bool> { true, false }, Ads.showAds);
        Assert.Equal(10, Ads.aderTime);
        Assert.Equal(30, Ads.ownAdChance);
        // The applied settings are written to data/Files/AdsSettings.xml, which is what the later
        // restart and LoadLocalSettings read back.
        Assert.Contains("remote-top", File.ReadAllText(Path.Combine(dir, "data", "Files", "AdsSettings.xml")));

        // A second start with no settings server: the switches come back from PlayerPrefs.
        Clear();
        // A server root with nothing under it makes the settings download fail, so this run has
        // only stored values to work with.
        Program.AddScenes("file:///nonexistent/");
        Load(0);
        // This assert runs before the failed download ends, so false here can only come from the
        // SHOWADSONLOAD 0 stored in the first run.
        Assert.False(Ads.showAdsOnLoad);
        Until(() => Output.Contains("[DownloadError] file:///nonexistent/settings/com.example.game"));
        // The log numbers each failed try, so by the time DownloadError appears the settings fetch
        // has been tried at least three times.
        Assert.Contains("3 error:", Output);
        Assert.Equal("remote-top", Ads.topBannerUnitIdAndroid);

        // Rereading the saved file gives the same id the failed start kept.
        Ads.LoadLocalSettings();
        Assert.Equal("remote-top", Ads.topBannerUnitIdAndroid);
    }

    [Fact]
    public void J2_TopBannerFollowsTheLoadedLevelAndShowsBeyondTheList()
    {
        Boot(Serve("SHOWTOPBANNER", "0,1", "BANNERATTOP", "0", "SMARTBANNER", "0"));
        // Level 0's SHOWTOPBANNER flag is 0 and BANNERATTOP is 0, so the banner is made at the
        // bottom and left hidden.
        Assert.EndsWith("[AdMob] banner top-id at Bottom hidden", Output.Trim());
        // Raising the loaded event by hand must still not show the banner while the current
        // level's flag is 0.
        Ads.TopBannerLoaded(null, System.EventArgs.Empty);
        Assert.DoesNotContain("at Bottom shown", Output);
        Load(1);
        Assert.EndsWith("[AdMob] banner top-id at Bottom shown", Output.Trim());
        // Level 3 lies past the two flags in SHOWTOPBANNER, and the banner is still shown there.
        Load(3);
        Assert.Contains("banner 3 2", Output);
        Assert.EndsWith("[AdMob] banner top-id at Bottom shown", Output.Trim());

        // USETOPBANNER 0: no banner in any scene.
        Clear();
        // Counted before the reboot, as the first run already logged banner lines.
        int banners = Count("[AdMob] banner");
        Boot(Serve("USETOPBANNER", "0", "SHOWTOPBANNER", "0"));
        Load(1);
        Assert.Equal(banners, Count("[AdMob] banner"));

        // The same settings, still fetched when the menu is left first, hide the banner made before them.
        Clear();
        // Counted first, because the earlier run in this test already logged this line.
        int applied = Count("Use top banner False");
        Program.AddScenes(Serve("USETOPBANNER", "0"));
        Load(0);
        // Level 1 is entered before the settings arrive, so a banner is made from defaults and
        // then hidden once USETOPBANNER 0 is applied. With BANNERATTOP not served, that banner
        // sits at Top.
        Load(1);
        Until(() => Count("Use top banner False") > applied);
        Assert.EndsWith("at Top hidden", Output.Trim());
    }

    [Fact]
    public void J3_InterstitialOnLoadThenUnityAdsAndAdMobAlternateAndAdMobReloads()
    {
        Boot(Serve("SHOWADSONLOAD", "1", "SHOWADS", "0,1,0"));
        // Level 0's SHOWADS flag is 0, so nothing shows at boot even though SHOWADSONLOAD is 1.
        Assert.Equal(0, Count("[Unity Ads] defaultZone"));
        Load(1);
        Assert.Equal(1, Count("[Unity Ads] defaultZone"));
        // Unity Ads took the show on load, so the next large banner call goes to the AdMob
        // interstitial.
        Ads.TryToShowLargeBanner();
        Assert.Equal(1, Count("[AdMob] interstitial large-id shown"));
        // One frame lets the shown interstitial load again. The next call is Unity Ads' turn, and
        // the one after it shows AdMob a second time.
        Host.Frame(FrameTime);
        Ads.TryToShowLargeBanner();
        Assert.Equal(2, Count("[Unity Ads] defaultZone"));
        Ads.TryToShowLargeBanner();
        Assert.Equal(2, Count("[AdMob] interstitial large-id shown"));
    }

    [Fact]
    public void J4_RewardedVideoRunsOnVideoFinishedAndFallsBackToTheOwnVideo()
    {
        int finished = 0;
        Program.AddScenes(Serve("OWNADCHANCE", "50"));
        Load(0);
        Ads.onVideoFinished = () => finished++;
        // Settings have not arrived yet, so nothing is shown and the callback is not called.
        Ads.TryToShowVideoBanner();
        Assert.Equal(0, finished);

        // Once the own video is being loaded into the player, a rewarded call plays Unity Ads and
        // calls back straight away.
        Until(() => Output.Contains("Loading to player"));
        Ads.TryToShowVideoBanner();
        Assert.Equal(1, finished);
        Assert.Contains("[Unity Ads] rewardedVideoZone", Output);

        // With no rewarded zone, the own video is the fallback, and onVideoFinished runs only when
        // it is closed.
        Ads.unityAdsRewardedZone = string.Empty;
        Ads.TryToShowVideoBanner();
        // 0.7 seconds gives the ad canvas time to come up.
        Frames(0.7f);
        Assert.True(VideoAds.adCanvas.gameObject.activeSelf);
        VideoAds.Close();
        Assert.Equal(2, finished);
    }

    [Fact]
    public void J5_AderShowsAVideoEveryAdTimeSeconds()
    {
        // ADERTIME 12 allows no video by 11.5 seconds and exactly one by 12.5.
        Boot(Serve("ADERTIME", "12"));
        new GameObject("Ader").AddComponent<Ader>();
        Frames(11.5f);
        Assert.Equal(0, Count("[Unity Ads] defaultZone"));
        Frames(1);
        Assert.Equal(1, Count("[Unity Ads] defaultZone"));
    }

    [Fact]
    public void ApplySettingsOverwritesThenAppendsListsAndKeepsWhatDoesNotParse()
    {
        Boot(Serve("SHOWADS", "1,1,1", "ADERTIME", "20"));
        // Flags overwrite by position and the old third true survives, with both "0" and " x"
        // giving false. "soon" does not parse, so aderTime stays 20.
        Ads.ApplySettings("<S><META><SHOWADS>0, x</SHOWADS><SHOWTOPBANNER>1,0</SHOWTOPBANNER><ADERTIME>soon</ADERTIME><USEUNITYADS>yes</USEUNITYADS></META></S>");
        Assert.Equal(new List<bool> { false, false, true }, Ads.showAds);
        Assert.Equal(new List<bool> { true, false }, Ads.showTopBanner);
        Assert.Equal(20, Ads.aderTime);
        Ads.TryToShowLargeBanner();
        Assert.DoesNotContain("[Unity Ads]", Output);

        // Without the closing META and S tags the XML does not parse, so nothing is applied and
        // ParseMeta logs that the XML is empty.
        Ads.ApplySettings("<S><META><ADERTIME>-1</ADERTIME><SHOWADS>1,1,0,1</SHOWADS>");
        Assert.Equal(20, Ads.aderTime);
        Assert.Contains("[ParseMeta] XML empty", Output);
        // Well-formed, -1 is taken as it is, and the four flags replace the three, the fourth
        // appended.
        Ads.ApplySettings("<S><META><ADERTIME>-1</ADERTIME><SHOWADS>1,1,0,1</SHOWADS></META></S>");
        Assert.Equal(-1, Ads.aderTime);
        Assert.Equal(new List<bool> { true, true, false, true }, Ads.showAds);
    }

    [Fact]
    public void RewardedVideoWaitsForSettingsEvenWhenTheyAreEmpty()
    {
        int finished = 0;
        Program.AddScenes("file:///nonexistent/");
        Load(0);
        Ads.onVideoFinished = () => finished++;
        // Unity Ads is initialised, so only the missing settings can hold the rewarded video back.
        UnityAdsHelper.Initialize();
        Ads.TryToShowVideoBanner();
        Assert.Equal(0, finished);
        // An empty settings string still counts as settings having arrived, which releases the
        // video.
        Ads.ApplySettings(string.Empty);
        Ads.TryToShowVideoBanner();
        Assert.Equal(1, finished);
    }

    [Fact]
    public void ImageVersionUnchangedUsesTheCachedImageAndEachApplyFetchesTheVideo()
    {
        string server = Serve("OWNADCHANCE", "50", "IMAGEVER", "3");
        // The first boot with IMAGEVER 3 fetches the image.
        BootWithOwnAd(server);
        Assert.Contains("update image True", Output);
        Clear();
        // Serving the same IMAGEVER 3 again makes the game reuse the stored image, and the own
        // video is ready right after boot.
        Boot(server);
        Assert.Contains("update image False", Output);
        Assert.Contains("load local image", Output);
        Assert.True(VideoAds.IsVideoReady());

        // Each apply of settings fetches the video again: two boots give two loads, and
        // LoadLocalSettings adds a third.
        Until(() => Count("Loading to player") == 2);
        Ads.LoadLocalSettings();
        Until(() => Count("Loading to player") == 3);

        Clear();
        // A changed version, 4 instead of 3, fetches the image once more.
        Boot(Serve("OWNADCHANCE", "50", "IMAGEVER", "4"));
        Assert.Equal(2, Count("update image True"));
    }

    [Fact]
    public void LargeBannerOrderOwnVideoFirstFallbacksAndTheShowingGuard()
    {
        // OWNADFIRST: the own video, and nothing else while it shows.
        BootWithOwnAd(Serve("OWNADCHANCE", "0.0001", "OWNADFIRST", "1", "LARGEBANNERIDANDROID", ""));
        // OWNADFIRST puts the own video first even with a tiny OWNADCHANCE. The empty large banner
        // id leaves AdMob with no interstitial for the later steps.
        Ads.TryToShowLargeBanner();
        Frames(0.7f);
        Assert.True(VideoAds.adCanvas.gameObject.activeSelf);
        // This call comes while the own video is showing, so it is ignored.
        Ads.TryToShowLargeBanner();
        Assert.DoesNotContain("[Unity Ads]", Output);
        VideoAds.Close();

        // No AdMob interstitial loaded: Unity Ads on its turn and as the fallback.
        Ads.TryToShowLargeBanner();
        Ads.TryToShowLargeBanner();
        Assert.Equal(2, Count("[Unity Ads] defaultZone"));

        // Neither network: the own video last, as ownAdChance is above 0.
        Ads.unityAdsDefaultZone = string.Empty;
        Ads.TryToShowLargeBanner();
        Frames(0.7f);
        Assert.True(VideoAds.adCanvas.gameObject.activeSelf);
    }

    [Fact]
    public void AderFloorOverrideSwitchOffAndAnotherMode()
    {
        Boot(Serve());
        Ader ader = new GameObject("Ader").AddComponent<Ader>();
        // adTime is private, so reflection sets it to 3. Still nothing plays by 9.5 seconds, and
        // four ads play by 50 seconds, one of them from the rewarded zone.
        typeof(Ader).GetField("adTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ader, 3f);
        ader.anotherMode = true;
        Frames(9.5f);
        Assert.DoesNotContain("[Unity Ads]", Output);
        Frames(40.5f);
        Assert.Equal(1, Count("[Unity Ads] rewardedVideoZone"));
        Assert.Equal(3, Count("[Unity Ads] defaultZone"));
        // Setting aderTime to 30 takes over: one more rewarded ad in the next 10 seconds, then
        // nothing for 19.
        Ads.aderTime = 30;
        Frames(10);
        Assert.Equal(2, Count("[Unity Ads] rewardedVideoZone"));
        Frames(19);
        Assert.Equal(2, Count("[Unity Ads] rewardedVideoZone"));
        Assert.Equal(3, Count("[Unity Ads] defaultZone"));

        // aderTime -1 switches the Ader off: it destroys itself within 31 seconds and shows
        // nothing more.
        Ads.aderTime = -1;
        Frames(31);
        Assert.Null(Object.FindObjectOfType<Ader>());
        Assert.Equal(3, Count("[Unity Ads] defaultZone"));
    }
}
