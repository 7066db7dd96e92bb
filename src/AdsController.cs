using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using Random = UnityEngine.Random;
using GoogleMobileAds.Api;
using UnityEngine.UI;

/// <summary>
/// Singleton that reads remote settings, then drives the banner, the interstitial, Unity Ads videos
/// and the game's own promo video, with per-scene switches indexed by build level.
/// </summary>
public class AdsController : MonoBehaviour
{
    public delegate void OnVideoFinished();

    static private AdsController instance;

    private bool useUnityAds = true;

    public bool smartBanner = false;

    public int unityAdsGameID = 61740;

    public string
        unityAdsDefaultZone = "defaultZone",
        unityAdsRewardedZone = "rewardedVideoZone";

    public string
        topBannerUnitIdAndroid,
        topBannerUnitIdIOS;

    private BannerView topBanner;

    public string
        largeBannerUnitIdAndroid,
        largeBannerUnitIdIOS;

    private InterstitialAd largeBanner;

    public bool
        atTop = true,
        useTopBanner = true,
        useLargeBanners = true;

    public OnVideoFinished onVideoFinished;

    [HideInInspector]
    public bool showAdsOnLoad = true;

    /// <summary>
    /// Set while any full-screen ad is up, so a second one is not started; each ad's close or
    /// finish callback clears it.
    /// </summary>
    private bool showing = false;

    [HideInInspector]
    public List<string> scenesList;
    [HideInInspector]
    public List<bool> showAds;
    [HideInInspector]
    public List<bool> showTopBanner;

    public float aderTime;

    public VideoAds videoAds;
    public float ownAdChance;
    bool ownAdFirst = false;
    bool inited = false;

    bool unityNow = true;

    public string adsSettingsURL = string.Empty;
    int imageVer = -1;

    /// <summary>
    /// Creates a persistent controller on first use if none is in the scene; its Awake runs Init,
    /// which starts the settings download, and Init runs here only if Awake started none.
    /// </summary>
    public static AdsController Instance()
    {
        if (instance == null)
        {
            GameObject go = new GameObject("AdsController");
            instance = go.AddComponent<AdsController>();
            if (instance.DownloadProgress == null)
                instance.Init();
        }
        return instance;
    }

    void Awake()
    {
        // A second copy, such as one placed in a scene loaded later, removes its whole GameObject
        // so only one instance keeps callbacks.
        if (instance != null && instance != this)
        {
            DestroyImmediate(gameObject);
            return;
        }

        instance = this;

        DontDestroyOnLoad(instance.gameObject);
        if (!inited)
            Init();

        Log("Awake");
    }

    void Init()
    {
        RestorePrefs();
        LoadRemoteSettings();
    }

    void StorePrefs()
    {
        StoreBool("Ads.showAdsOnReload", showAdsOnLoad);
        for (int i = 0; i < showAds.Count; i++)
            StoreBool("Ads.showAds" + i, showAds[i]);
        for (int i = 0; i < showTopBanner.Count; i++)
            StoreBool("Ads.showTopBanner" + i, showTopBanner[i]);

    }

    void RestorePrefs()
    {
        Log("Restore prefs");
        if (showAds == null)
            showAds = new List<bool>();
        if (showTopBanner == null)
            showTopBanner = new List<bool>();
        showAdsOnLoad = RestoreBool("Ads.showAdsOnReload");
        for (int i = 0; i < showAds.Count; i++)
            showAds[i] = RestoreBool("Ads.showAds" + i);
        for (int i = 0; i < showTopBanner.Count; i++)
            showTopBanner[i] = RestoreBool("Ads.showTopBanner" + i);
    }

    void StoreBool(string key, bool b)
    {
        if (b)
            PlayerPrefs.SetInt(key, 1);
        else
            PlayerPrefs.SetInt(key, 0);
    }

    bool RestoreBool(string key)
    {
        // A missing key reads as true, so a scene with no stored value shows ads.
        return (PlayerPrefs.GetInt(key, 1) == 1);
    }

    public void InitializeTopBanner()
    {
        if (topBanner != null)
        {
            Log("Destroying top banner");
            topBanner.Destroy();
        }

#if UNITY_IOS
        string adUnitId = topBannerUnitIdIOS;
#else
        string adUnitId = topBannerUnitIdAndroid;
#endif

        AdPosition position;
        if (atTop)
            position = AdPosition.Top;
        else
            position = AdPosition.Bottom;

        if (smartBanner)
            topBanner = new BannerView(adUnitId, AdSize.SmartBanner, position);
        else
            topBanner = new BannerView(adUnitId, AdSize.Banner, position);
        AdRequest request = new AdRequest.Builder().Build();
        topBanner.LoadAd(request);

        // Handlers are attached after LoadAd; a load that finished before this would not call
        // TopBannerLoaded.
        topBanner.AdLoaded += TopBannerLoaded;
        topBanner.AdOpened += TopBannerOpened;
        topBanner.AdFailedToLoad += TopBanneFailedToLoad;
        topBanner.AdClosed += TopBannerClosed;
    }

    public void TopBannerLoaded(object sender, EventArgs args)
    {
        int index = Application.loadedLevel;
        if (index >= showTopBanner.Count || showTopBanner[index])
            ShowTopBanner();
        Log("Banner loaded admob");
    }

    public void TopBannerOpened(object sender, EventArgs args)
    {
        Log("Banner opened admob");
    }

    public void TopBanneFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        Log("Banner failed to load admob");
    }

    public void TopBannerClosed(object sender, EventArgs args)
    {

    }

    public void ShowTopBanner()
    {
        if (!useTopBanner)
        {
            HideTopBanner();
            return;
        }
        if (topBanner == null)
            InitializeTopBanner();
        topBanner.Show();
    }

    /// <summary>
    /// Clears showing as well, because it also serves as the close callback of the own promo video.
    /// </summary>
    void ShowTopBannerIfNeed()
    {
        showing = false;
        int index = Application.loadedLevel;
        // Scenes beyond the end of the list show the banner by default.
        if (index < showTopBanner.Count)
        {
            if (showTopBanner[index])
                ShowTopBanner();
            else
                HideTopBanner();
        }
        else
            ShowTopBanner();
    }

    public void HideTopBanner()
    {
        if (topBanner == null && !useTopBanner)
            return;
        if (topBanner == null)
            InitializeTopBanner();
        topBanner.Hide();
    }

    public void InitLargeBanner()
    {
        if (largeBanner != null)
            largeBanner.Destroy();

#if UNITY_IOS
        string adUnitId = largeBannerUnitIdIOS;
#else
        string adUnitId = largeBannerUnitIdAndroid;
#endif

        largeBanner = new InterstitialAd(adUnitId);

        largeBanner.AdLoaded += LargeBannerLoaded;
        largeBanner.AdOpened += LargeBannerOpened;
        largeBanner.AdFailedToLoad += LargeBannerFailedToLoad;
        largeBanner.AdClosed += LargeBannerClosed;
        RequestLargeBanner();
    }

    public void RequestLargeBanner()
    {
        // Clears the flag first so Update does not rebuild the interstitial again on the next
        // frame.
        requestLargeBanner = false;
        if (largeBanner == null)
            return;
        AdRequest request = new AdRequest.Builder().Build();
        largeBanner.LoadAd(request);
    }

    bool requestLargeBanner = false;

    /// <summary>
    /// Order: own video (forced first or by ownAdChance percent), then Unity Ads when it is its
    /// turn, then the AdMob interstitial, then Unity Ads as a fallback, then the own video if
    /// ownAdChance is above 0.
    /// </summary>
    public void TryToShowLargeBanner()
    {
        if (showing)
            return;

        if (videoAds != null && videoAds.IsVideoReady())
        {
            // ownAdChance is a percentage in 0 to 100; with 25, about one call in four picks the
            // own video.
            if (ownAdFirst || Random.Range(0, 100f) < ownAdChance)
            {
                // The 0.5 s delay lets the caller finish, for example a scene load, before the
                // video starts.
                Invoke("ShowOwnAd", 0.5f);
                return;
            }
        }

        bool shown = false;

        if (useUnityAds && unityNow && UnityAdsHelper.IsReady(unityAdsDefaultZone))
        {
            showing = true;
            UnityAdsHelper.onFinished = BannerClosed;
            UnityAdsHelper.onSkipped = BannerClosed;
            UnityAdsHelper.ShowAd(unityAdsDefaultZone);
            // unityNow alternates networks: after a Unity ad the next call tries AdMob first, and
            // showing AdMob sets it back.
            unityNow = false;
            return;
        }
        

        if (largeBanner != null)
        {
            shown = false;
            if (largeBanner.IsLoaded())
            {
                showing = true;
                largeBanner.Show();
                shown = true;
                unityNow = true;
            }
        }
        else
        {
            unityNow = true;
        }

        if (useUnityAds && !shown && UnityAdsHelper.IsReady(unityAdsDefaultZone))
        {
            showing = true;
            UnityAdsHelper.onFinished = BannerClosed;
            UnityAdsHelper.onSkipped = BannerClosed;
            UnityAdsHelper.ShowAd(unityAdsDefaultZone);
            unityNow = false;
            return;
        }

        if (!shown)
        {
            if (videoAds != null && videoAds.IsVideoReady() && ownAdChance > 0)
            {
                Invoke("ShowOwnAd", 0.5f);
                return;
            }
        }

    }

    public void LargeBannerLoaded(object sender, EventArgs args)
    {
        Log("Large banner loaded");
    }

    public void LargeBannerOpened(object sender, EventArgs args)
    {

    }

    public void LargeBannerFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        // Update rebuilds and reloads the interstitial on the next frame, because an interstitial
        // object is loaded only once.
        requestLargeBanner = true;
    }

    public void LargeBannerClosed(object sender, EventArgs args)
    {
        showing = false;
        requestLargeBanner = true;
    }

    /// <summary>
    /// Rewarded zone, else the own video unskippable; onVideoFinished runs when the video plays to
    /// the end, while skipping just clears showing.
    /// </summary>
    public void TryToShowVideoBanner()
    {
        if (!inited)
            return;
        if (showing)
            return;

        if (useUnityAds && UnityAdsHelper.IsReady(unityAdsRewardedZone))
        {
            showing = true;
            UnityAdsHelper.onFinished = VideoFinished;
            UnityAdsHelper.onSkipped = BannerClosed;
            UnityAdsHelper.ShowAd(unityAdsRewardedZone);
            return;
        }

        if (videoAds != null && videoAds.IsVideoReady() && ownAdChance > 0)
        {
            Invoke("ShowOwnAdUnskipable", 0.5f);
            return;
        }
    }

    public void VideoFinished()
    {
        Log("Video finished " + onVideoFinished);
        showing = false;
        ShowTopBannerIfNeed();
        if (onVideoFinished != null)
            onVideoFinished.Invoke();
    }

    public void BannerClosed()
    {
        showing = false;
    }

    
    /// <summary>
    /// Like TryToShowLargeBanner but without AdMob; does nothing until the settings have been
    /// applied.
    /// </summary>
    public void TryToShowVideoBannerSkippable()
    {
        if (!inited)
            return;
        if (showing)
            return;

        if (videoAds != null && videoAds.IsVideoReady())
        {
            if (ownAdFirst || Random.Range(0, 100f) < ownAdChance)
            {
                Invoke("ShowOwnAd", 0.5f);
                return;
            }
        }

        if (useUnityAds && UnityAdsHelper.IsReady(unityAdsDefaultZone))
        {
            showing = true;
            UnityAdsHelper.onFinished = BannerClosed;
            UnityAdsHelper.onSkipped = BannerClosed;
            UnityAdsHelper.ShowAd(unityAdsDefaultZone);
            unityNow = false;
            return;
        }


        if (videoAds != null && videoAds.IsVideoReady() && ownAdChance > 0)
        {
            Invoke("ShowOwnAd", 0.5f);
            return;
        }
    }

    void Start()
    {
        Log("Start");
    }

    void Update()
    {
        if (requestLargeBanner)
        {
            InitLargeBanner();
        }
    }

    void OnDestroy()
    {
        Log("Destroying banner");
        if (topBanner != null)
            topBanner.Destroy();
        if (largeBanner != null)
            largeBanner.Destroy();
    }

    /// <summary>
    /// Picks up this scene's console text if one is tagged, then sets the banner and the
    /// interstitial per the scene lists.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        try
        {
            GameObject console_go = GameObject.FindGameObjectWithTag("Console");
            if (console_go != null)
                console = console_go.GetComponent<Text>();
        }
        catch { }

        Log("Level loaded " + level + " " + showAdsOnLoad + " " + showAds.Count);

        Log("Check if should show top banner " + level + " " + showTopBanner.Count);
        if (level < showTopBanner.Count)
        {
            if (showTopBanner[level])
                ShowTopBanner();
            else
                HideTopBanner();
        }
        else
            ShowTopBanner();

        if (!showAdsOnLoad)
            return;

        // Scenes beyond the showAds list still get the interstitial.
        if (level < showAds.Count && !showAds[level])
            return;

        TryToShowLargeBanner();
    }


    public Text console;

    public void Log(string str)
    {
        if (console != null)
            console.text += " " + str + "\n";
        Debug.Log(str);
    }

    #region Settings

    /// <summary>
    /// Applies keys from the META XML; a missing or unparsable key mostly leaves the current value,
    /// and inited is set even when the string is empty or invalid.
    /// </summary>
    public void ApplySettings(string settingsStr)
    {
        inited = true;

        Debug.Log("Apply settings\n" + settingsStr);

        try
        {
            GameObject console_go = GameObject.FindGameObjectWithTag("Console");
            if (console_go != null)
                console = console_go.GetComponent<Text>();
        }
        catch { }

        Dictionary<string, string> param = ParseMeta(settingsStr);

        if (param.ContainsKey("USEUNITYADS"))
        {
            int x = 0;
            // A value that does not parse gives 0, so the flag turns false.
            int.TryParse(param["USEUNITYADS"], out x);
            useUnityAds = (x == 1);
        }

        if (param.ContainsKey("UNITYADSGAMEID"))
        {
            int x;
            if (int.TryParse(param["UNITYADSGAMEID"], out x))
            {
                unityAdsGameID = x;
                Log("New unityAdsGameID: " + unityAdsGameID);
            }
        }

        if (param.ContainsKey("UADEFAULTZONE"))
            unityAdsDefaultZone = param["UADEFAULTZONE"];

        if (param.ContainsKey("UAREWARDEDZONE"))
            unityAdsRewardedZone = param["UAREWARDEDZONE"];

        if (param.ContainsKey("BANNERATTOP"))
        {
            int x = 0;
            int.TryParse(param["BANNERATTOP"], out x);
            atTop = (x == 1);
        }

        if (param.ContainsKey("SMARTBANNER"))
        {
            int x = 0;
            int.TryParse(param["SMARTBANNER"], out x);
            smartBanner = (x == 1);
        }

        if (param.ContainsKey("TOPBANNERIDANDROID"))
            topBannerUnitIdAndroid = param["TOPBANNERIDANDROID"];

        if (param.ContainsKey("TOPBANNERIDIOS"))
            topBannerUnitIdIOS = param["TOPBANNERIDIOS"];

        if (param.ContainsKey("LARGEBANNERIDANDROID"))
            largeBannerUnitIdAndroid = param["LARGEBANNERIDANDROID"];

        if (param.ContainsKey("LARGEBANNERIDIOS"))
            largeBannerUnitIdIOS = param["LARGEBANNERIDIOS"];

        if (param.ContainsKey("USETOPBANNER"))
        {
            int x = 0;
            int.TryParse(param["USETOPBANNER"], out x);
            useTopBanner = (x == 1);
        }

        if (param.ContainsKey("USELARGEBANNER"))
        {
            int x = 0;
            int.TryParse(param["USELARGEBANNER"], out x);
            useLargeBanners = (x == 1);
        }

        if (param.ContainsKey("SHOWADSONLOAD"))
        {
            int x = 0;
            int.TryParse(param["SHOWADSONLOAD"], out x);
            showAdsOnLoad = (x == 1);
        }

        if (param.ContainsKey("SHOWADS"))
        {
            string s = param["SHOWADS"];
            s = s.Trim();
            s = s.Replace(" ", string.Empty);
            string[] vals = s.Split(new char[] {','});

            Log("SHOWADS Found " + vals.Length + " values");
            // Overwrites existing entries, then appends the rest; a shorter remote list keeps the
            // old tail. A value that does not parse reads as false, since TryParse leaves 0.
            for (int i = 0; i < showAds.Count && i < vals.Length; i++)
            {
                int x = 1;
                int.TryParse(vals[i], out x);
                showAds[i] = (x == 1);
                Log(i + " " + (x == 1));
            }
            for (int i = showAds.Count; i < vals.Length; i++)
            {
                int x = 1;
                int.TryParse(vals[i], out x);
                showAds.Add(x == 1);
                Log(i + " " + (x == 1));
            }
        }

        if (param.ContainsKey("SHOWTOPBANNER"))
        {
            string s = param["SHOWTOPBANNER"];
            s = s.Trim();
            s = s.Replace(" ", string.Empty);
            string[] vals = s.Split(new char[] { ',' });

            Log("SHOWTOPBANNER Found " + vals.Length + " values");
            for (int i = 0; i < showTopBanner.Count && i < vals.Length; i++)
            {
                int x = 1;
                int.TryParse(vals[i], out x);
                showTopBanner[i] = (x == 1);
                Log(i + " " + (x == 1));
            }
            for (int i = showTopBanner.Count; i < vals.Length; i++)
            {
                int x = 1;
                int.TryParse(vals[i], out x);
                showTopBanner.Add(x == 1);
                Log(i + " " + (x == 1));
            }
        }

        if (param.ContainsKey("ADERTIME"))
        {
            float x = aderTime;
            // TryParse sets x to 0 on failure, so the old aderTime is kept only through this
            // check.
            if (float.TryParse(param["ADERTIME"], out x))
                aderTime = x;
        }

        bool imgChanged = false;
        if (param.ContainsKey("IMAGEVER"))
        {
            int x = -1;
            int.TryParse(param["IMAGEVER"], out x);
            // imageVer holds the version stored before this download; a higher remote value tells
            // the video ads to refresh their images.
            if (imageVer < x)
            {
                imgChanged = true;
            }
        }

        if (param.ContainsKey("OWNADCHANCE"))
        {
            float x = ownAdChance;
            if (float.TryParse(param["OWNADCHANCE"], out x))
                ownAdChance = x;

            if (ownAdChance > 0 && videoAds != null)
            {
                videoAds.Initialize(imgChanged);
            }
        }

        if (param.ContainsKey("OWNADFIRST"))
        {
            int x = 0;
            int.TryParse(param["OWNADFIRST"], out x);
            ownAdFirst = (x == 1);
        }

        if (param.ContainsKey("GAMEURL"))
        {

            if (videoAds != null)
            {
                videoAds.gameUrl = param["GAMEURL"];
            }
        }
        


        // Stores the lists so RestorePrefs can read them back by index.
        StorePrefs();
        PlayerPrefs.SetInt("AdsControllerFirstLaunch", 0);

        Debug.LogWarning("Ader time " + aderTime);

        // Same 10 second floor as Ader, for example 4 becomes 10; 0 and negatives stay and turn
        // the timer off.
        if (aderTime > 0 && aderTime < 10)
            aderTime = 10;


        Log("Applying settings");
        Log(topBannerUnitIdAndroid + "\n" +
            largeBannerUnitIdAndroid);

        // Without the UnityAdsSettings resource the method returns here, so no banner or
        // interstitial is created.
        UnityAdsSettings settings = (UnityAdsSettings)Resources.Load("UnityAdsSettings");
        if (settings == null)
        {
            Log("Failed to initialize Unity Ads. Settings file not found.");
            return;
        }
        settings.androidGameId = unityAdsGameID.ToString();
        settings.iosGameId = unityAdsGameID.ToString();

        UnityAdsHelper.Initialize();
        Log("Unity ads initialized");

        

        Log("Use top banner " + useTopBanner);
        Log("Use large banners " + useLargeBanners);
        if (useTopBanner)
        {
            InitializeTopBanner();
            // Hidden right away; the scene check below decides whether it is shown.
            topBanner.Hide();
        }
        Log("Top banner initialized");

        if (useLargeBanners)
        {
            InitLargeBanner();
        }
        Log("Admob initialized");

        int level = Application.loadedLevel;
        Log("Check if should show top banner " + level + " " + showTopBanner.Count);
        if (level < showTopBanner.Count)
        {
            if (showTopBanner[level])
                ShowTopBanner();
            else
                HideTopBanner();
        }
        else
            ShowTopBanner();
    }

    /// <summary>
    /// Applies the cached copy; with no file an empty string is parsed and no keys change.
    /// </summary>
    public void LoadLocalSettings()
    {
        string path = Application.persistentDataPath + "/Files/AdsSettings.xml";
        string str = string.Empty;
        if (File.Exists(path))
            str = File.ReadAllText(path);
        ApplySettings(str);
    }

    public void LoadRemoteSettings()
    {
        // The bundle identifier is appended straight to the URL, so adsSettingsURL must end where
        // the id belongs.
        string url = adsSettingsURL + Application.bundleIdentifier;
        Log("[GMAModelContent.DownloadRemote] Downloading " + url);
        // Null when the same URL is already in progress; the download itself begins on a later
        // frame.
        DownloadProgress = GMADownloader.Instance().Download(url, DownloadFinished, DownloadError);
    }

    public void DownloadFinished(object result)
    {
        DownloadProgress = null;
        if (!(result is WWW))
            return;

        WWW l_xRequest = (WWW)result;

        string path = Application.persistentDataPath + "/Files/AdsSettings.xml";

        // Reads IMAGEVER from the old cached file before it is replaced, for the comparison in
        // ApplySettings.
        if (File.Exists(path))
        {
            Log("[DownloadFinished] File exist");
            string str = File.ReadAllText(path);
            Dictionary<string, string> param = ParseMeta(str);
            if (param.ContainsKey("IMAGEVER"))
            {
                int x = -1;
                int.TryParse(param["IMAGEVER"], out x);
                imageVer = x;
            }
            else
                Debug.LogError("Not contains");
            File.Delete(path);
        }

        if (!Directory.Exists(Application.persistentDataPath + "/Files"))
            Directory.CreateDirectory(Application.persistentDataPath + "/Files");
        File.WriteAllBytes(path, l_xRequest.bytes);

        ApplySettings(l_xRequest.text);
    }

    public void DownloadError(object result)
    {
        DownloadProgress = null;
        if (!(result is WWW))
            return;

        WWW l_xRequest = (WWW)result;

        Log("[DownloadError] " + l_xRequest.url + " failed:" + l_xRequest.error);
        LoadLocalSettings();
    }

    private Dictionary<string, string> ParseMeta(string _data)
    {
        Dictionary<string, string> l_xMeta = new Dictionary<string, string>();

        XmlDocument l_xDoc = new XmlDocument();
        // No resolver, so external entities in the downloaded XML are not fetched.
        l_xDoc.XmlResolver = null;
        try
        {
            l_xDoc.LoadXml(_data);
        }
        catch
        {
            Log("[ParseMeta] XML empty");
            return l_xMeta;
        }

        XmlNodeList l_xMetaNodes = l_xDoc.GetElementsByTagName("META");
        foreach (XmlNode l_xMetaNode in l_xMetaNodes)
        {
            foreach (XmlNode l_xNode in l_xMetaNode.ChildNodes)
            {
                // A repeated tag with text makes Add throw, which stops parsing; empty elements
                // are skipped.
                if (l_xNode.InnerText != string.Empty)
                    l_xMeta.Add(l_xNode.LocalName, l_xNode.InnerText);
            }
        }

        Log("[ParseMeta] Parsing finished");

        return l_xMeta;
    }
    public GMADownloader.ProgressProvider DownloadProgress;
    #endregion

    #region OwnAds

    /// <summary>
    /// The top banner is hidden during the video and restored by ShowTopBannerIfNeed, which also
    /// clears showing.
    /// </summary>
    void ShowOwnAd()
    {
        ownAdFirst = false;
        showing = true;
        HideTopBanner();
        videoAds.SetCallback(ShowTopBannerIfNeed);
        videoAds.ShownSkipableVideo(3.5f);
    }

    void ShowOwnAdUnskipable()
    {
        ownAdFirst = false;
        showing = true;
        HideTopBanner();
        videoAds.SetCallback(VideoFinished);
        videoAds.ShownUnskipableVideo();
    }

    #endregion
}
