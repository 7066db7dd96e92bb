// Stands in for the Unity Ads helper. There is no ad network: once initialised from the UnityAdsSettings
// resource, every named zone is ready, and an ad plays to its end as soon as it is shown.
using System;
using UnityEngine;

public static class UnityAdsHelper
{
    public static Action onFinished, onSkipped;

    static bool initialized;
    static string gameId;
    static bool testMode;

    public static void Initialize()
    {
        UnityAdsSettings settings = (UnityAdsSettings)Resources.Load("UnityAdsSettings");
        if (settings == null)
        {
            Debug.LogError("Unity Ads: the UnityAdsSettings resource was not found");
            return;
        }
        gameId = settings.androidGameId;
        testMode = settings.enableTestMode;
        initialized = true;
        Debug.Log("Unity Ads initialized for game " + gameId + (testMode ? " in test mode" : string.Empty));
    }

    public static bool IsReady(string zone)
    {
        return initialized && !string.IsNullOrEmpty(zone);
    }

    public static void ShowAd(string zone)
    {
        Console.WriteLine("[Unity Ads] " + zone + " video of game " + gameId + " played to its end");
        if (onFinished != null)
            onFinished();
    }
}
