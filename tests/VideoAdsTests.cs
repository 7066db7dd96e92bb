/*
 * Tests the own video ad. It plays the fetched video over the menu with a skip countdown, shows
 * the vertical image at the end, opens the store link and calls back on close. For the unskippable
 * show, it takes over the other roots, sound and time scale, and Close hands them back as they
 * were.
 */
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class VideoAdsTests : EngineTest
{
    [Fact]
    public void J6_OwnAdPlaysTheFetchedVideoCountsDownShowsTheImageAtTheEndAndClosesWithTheCallback()
    {
        int closed = 0;
        BootWithOwnAd(Serve("OWNADCHANCE", "50"));
        VideoAds ad = VideoAds;
        // The fetched video is played from data/Data/videoad.mp4 under the game directory.
        Assert.Equal("file://" + dir + "/data/Data/videoad.mp4", ad.player.m_strFileName);
        GameObject menu = Object.FindObjectOfType<StartController>().gameObject;

        ad.SetCallback(() => closed++);
        // With a 3.5-second skip delay, one second in the label counts 2 seconds, and after four
        // it offers the skip.
        ad.ShownSkipableVideo(3.5f);
        Frames(1);
        Assert.False(menu.activeSelf);
        Assert.True(ad.videoPlane.gameObject.activeSelf);
        Assert.Equal("Skip in 2 seconds", ad.lbl.text);
        Frames(3);
        Assert.Equal("Skip video", ad.lbl.text);
        Assert.False(ad.imgVertical.gameObject.activeSelf);
        // At 5.5 seconds the video has ended, so the vertical image shows.
        Frames(1.5f);
        Assert.True(ad.imgVertical.gameObject.activeSelf);

        ad.GoToUrl();
        // GoToUrl opens the store page, closes the canvas, brings the menu back and calls the
        // callback once.
        Frames(0.2f);
        Assert.Contains("[Application] OpenURL https://store.example/game", Output);
        Assert.False(ad.adCanvas.gameObject.activeSelf);
        Assert.True(menu.activeSelf);
        Assert.Equal(1, closed);
    }

    [Fact]
    public void UnskippableShowHoldsTheOtherRootsSoundAndTimeScaleAndCloseRestoresThem()
    {
        BootWithOwnAd(Serve("OWNADCHANCE", "50"));
        VideoAds ad = VideoAds;
        GameObject menu = Object.FindObjectOfType<StartController>().gameObject;
        GameObject links = Object.FindObjectOfType<GoToURL>().gameObject;
        // links is inactive before the show, so Close must leave it inactive instead of switching
        // every root back on.
        links.SetActive(false);
        AudioListener.volume = 0.25f;
        AudioListener.pause = true;
        Time.timeScale = 0.5f;

        ad.ShownUnskipableVideo();
        Frames(1);
        Assert.False(menu.activeSelf);
        Assert.True(ad.gameObject.activeSelf && ad.toShow.activeSelf);
        // The downloader is left running while the other roots are held.
        Assert.True(Object.FindObjectOfType<GMADownloader>() != null);
        Assert.Equal(1, AudioListener.volume);
        Assert.False(AudioListener.pause);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal("4", ad.lbl.text);
        // Skip does not end the unskippable video, so the end image stays hidden.
        ad.Skip();
        Assert.False(ad.imgVertical.gameObject.activeSelf);

        ad.Close();
        Assert.True(menu.activeSelf);
        Assert.False(links.activeSelf || ad.toShow.activeSelf);
        Assert.Equal(0.25f, AudioListener.volume);
        Assert.True(AudioListener.pause);
        Assert.Equal(0.5f, Time.timeScale);

        // Closed before the show has held anything: nothing changes, then or later.
        AudioListener.volume = 0.75f;
        ad.ShownUnskipableVideo();
        ad.Close();
        // Half a second later, nothing held is applied late.
        Frames(0.5f);
        Assert.True(menu.activeSelf);
        Assert.Equal(0.75f, AudioListener.volume);
        Assert.Equal(0.5f, Time.timeScale);
    }
}
