using UnityEngine;

public class UnityAdsSettings : ScriptableObject
{
#pragma warning disable 0649

    ///  Replace this with your Unity Ads Game ID.
    public const string defaultIosGameId = "YOUR_IOS_GAME_ID";
    public const string defaultAndroidGameId = "YOUR_ANDROID_GAME_ID";


public string iosGameId;
public string androidGameId;

    ///  Enabling test mode will cause Unity Ads to serve test ads and fake transactions at all times.
public bool enableTestMode = true;

    ///  Enabling this option will print informative log messages from Unity Ads.
public bool showInfoLogs;

    ///  Ebabling this will print debugging statements
public bool showDebugLogs;

    ///  Enabling this option will print warning log messages from Unity Ads.
public bool showWarningLogs = true;

    ///  Enabling this option will print error log messages from Unity Ads.
public bool showErrorLogs = true;

    #pragma warning restore 0649

    /// <summary>
    /// Fills both IDs from the constants; values saved on the asset overwrite them when it loads.
    /// </summary>
    public UnityAdsSettings() {
        iosGameId = defaultIosGameId;
        androidGameId = defaultAndroidGameId;
    }
}
