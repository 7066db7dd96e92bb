/*
 * Downloads URLs, each in its own coroutine. Download rejects a URL already in downloadingFiles,
 * queues a DownloadParams and returns its GetProgress for polling. Update dequeues one entry per
 * frame, marks its URL as downloading and starts DownloadCoroutine. That coroutine fetches with
 * WWW, retries on error, hands the WWW to the finished or error callback and then frees the URL.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GMADownloader : MonoBehaviour
{
    /// <summary>
    /// Holds one request's callbacks and progress; progress is the last logged step and
    /// currentProgress the last raw value.
    /// </summary>
    private class DownloadParams
    {
        public string url;
        public Action<object> onDownloadFinished;
        public Action<object> onDownloadError;
        private float currentProgress;
        private float progress = -0.1f;

        public DownloadParams(string url, Action<object> onDownloadFinished, Action<object> onDownloadError = null)
        {
            this.url = url;
            this.onDownloadFinished = onDownloadFinished;
            this.onDownloadError = onDownloadError;
        }

        public void SetProgress(float p)
        {
            currentProgress = p;
            // Starting at -0.1 makes the first report, even 0, log. After p=0.37 it logs and
            // stores 0.3, so the next log comes at 0.4 or on any drop below 0.3.
            if (p >= progress + 0.1f || p < progress)
            {
                GMALogger.Log("[Downloader " + GetHashCode() + "] download progress " + (100 * p) + "%");
                progress = ((int)(10 * p)) / 10.0f;
            }
        }

        public float GetProgress()
        {
            return currentProgress;
        }
    }

    public delegate float ProgressProvider();

    private static GMADownloader instance;

    private static Queue queue = new Queue();
    /// <summary>
    /// Both fields refer to the same static queue through a thread-safe wrapper, so every
    /// GMADownloader instance shares pending requests.
    /// </summary>
    private Queue downloadingQueue = Queue.Synchronized(queue);
    private List<string> downloadingFiles = new List<string>();

    public static GMADownloader Instance()
    {
        if (instance == null)
            instance = FindObjectOfType<GMADownloader>();
        // A downloader found in the scene is used as it is; only a newly created one is made
        // persistent.
        if (instance == null)
        {
            GameObject go = new GameObject("Downloader");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<GMADownloader>();
        }
        return instance;
    }

    void Awake()
    {
        if (instance != null && instance != this)
            Destroy(this);
        else
            instance = this;
    }

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (downloadingQueue.Count > 0)
        {
            object obj = downloadingQueue.Dequeue();
            DownloadParams prms = (DownloadParams) obj;
            downloadingFiles.Add(prms.url);
            StartCoroutine(DownloadCoroutine(prms));
        }
	}

    public ProgressProvider Download(string url, Action<object> onDownloadFinished, Action<object> onDownloadError = null)
    {
        if (downloadingFiles.Contains(url))
            return null;
        var prms = new DownloadParams(url, onDownloadFinished, onDownloadError);
        downloadingQueue.Enqueue(prms);
        // The caller polls this delegate for the latest raw progress, from 0 to 1.
        return prms.GetProgress;
    }

    IEnumerator DownloadCoroutine(DownloadParams prms)
    {
        if (prms == null)
            yield break;

        string url = prms.url;
        Action<object> onDownloadFinished = prms.onDownloadFinished;
	    Action<object> onDownloadError = prms.onDownloadError;

        url = url.Trim();
        GMALogger.Log("[Downloader.DownloadCoroutine] Download file : " + url);

		WWW www = new WWW(url);

        float progress = 0;

        while (!www.isDone)
        {
            yield return null;
            if (www.progress > progress + 0.01f || www.progress < progress)
            {
                progress = www.progress;
                prms.SetProgress(progress);
            }
        }

        int trynum = 0;
        // Retries at most three times, each after one second, so one request makes up to four
        // attempts.
        while (trynum < 3 && !string.IsNullOrEmpty(www.error))
        {
            trynum++;

            GMALogger.Log("[Downloader.DownloadCoroutine] " + trynum + " error: " + www.error);

            www.Dispose();
            www = null;
            yield return new WaitForSeconds(1);
            
            www = new WWW(url);

            progress = 0;

            while (!www.isDone)
            {
                yield return null;
                if (www.progress > progress + 0.01f || www.progress < progress)
                {
                    progress = www.progress;
                    prms.SetProgress(progress);
                }
            }
        }

        if (string.IsNullOrEmpty(www.error))
        {
            GMALogger.Log("[Downloader.DownloadCoroutine] Download finished " + url);
            if (onDownloadFinished != null)
                onDownloadFinished(www);
        }
        else
        {
            GMALogger.Log("[Downloader.DownloadCoroutine] Last error: " + www.error);
            if (onDownloadError != null)
                onDownloadError(www);
        }

        // The URL is freed only after the callbacks run, so a callback that requests the same URL
        // gets null.
        if (downloadingFiles.Contains(prms.url))
            downloadingFiles.Remove(prms.url);

        // The WWW is disposed once the callbacks return, so they must copy its text or bytes
        // before then.
        www.Dispose();
        www = null;

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Only started downloads count; a URL still waiting in the queue returns false.
    /// </summary>
    public bool FileIsDownloading(string name)
    {
        return downloadingFiles.Contains(name);
    }
}
