/*
 * Runs a full-screen video ad backed by a fallback image, both fetched through GMADownloader and
 * cached under persistentDataPath/Data. Initialize picks the image for the screen's orientation,
 * may reuse a cached copy, and then starts both downloads. The image callback marks the ad ready,
 * and the video callback loads the saved file into player. A Shown…Video call hides every other
 * root object, overrides audio and time scale, and either plays the video with a label countdown
 * or shows only the image. Close puts the saved state back and invokes the registered callback.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;
using System.Collections.Generic;

public class VideoAds : MonoBehaviour {

	private enum Orientation
	{
		vertical,
		horizontal
	}

	public Canvas adCanvas;
	public MediaPlayerCtrl player;
	private MediaPlayerCtrl.VideoEnd callback;

	public RectTransform videoPlane;
	public Image imgVertical;
	public Image imgHorizontal;
	/// <summary>
	/// Holds whichever of imgVertical or imgHorizontal Awake chose for the orientation; every
	/// sprite assignment and show or hide goes through this field.
	/// </summary>
	private Image img;

	public Text lbl;


	private int videoLength;

	private Orientation orientation;

	public string videoURL = string.Empty;
	public string verticalImageURL = string.Empty;
	public string horizontalImageURL = string.Empty;

	private string imageURL;
	/// <summary>
	/// Becomes true once the ad image exists, either from the cache or from a download; this flag
	/// alone gates the Shown methods and IsVideoReady.
	/// </summary>
	private bool imageReady;

	private string loacalVideoPath;

	private float timer;

	private bool canSkip;

	public string gameUrl;


	public GameObject toShow;
	public GameObject toSwitch;
	/// <summary>
	/// Holds the root objects captured by DoStartShow, and states keeps each object's earlier
	/// activeSelf at the same index; null here means nothing is hidden.
	/// </summary>
	private GameObject[] objects;
	private List<bool> states = new List<bool>();


	/// <summary>
	/// These audio and time settings are saved by DoStartShow and restored by StopShow.
	/// </summary>
	private bool audoListenerPause;
	private float timeScale;
	private float volume;

	public GameObject btnSndOn;
	public GameObject btnSndOff;

	void Awake()
	{
		toShow.SetActive (false);
		adCanvas.gameObject.SetActive (false);
		imgVertical.gameObject.SetActive (false);
		imgHorizontal.gameObject.SetActive (false);

		// When the video ends by itself, the ad falls through to the same image screen that Skip
		// shows.
		player.OnEnd = VideoEnd; 

		float scrAr = (float)Screen.width/(float)Screen.height;
		if (scrAr > 1) 
		{
			orientation = Orientation.horizontal;
			img = imgHorizontal;
		} 
		else 
		{
			orientation = Orientation.vertical;
			img = imgVertical;
		}
	}

	void Start()
	{
		player.m_strFileName = string.Empty; 
	}

	public void Initialize (bool updateImage)
	{
		AdsController.Instance ().Log ("!!!!!!!!!!!![VideoAds.Initialize] update image "+updateImage);

		imageURL = verticalImageURL;
		float scrAr = (float)Screen.width/(float)Screen.height;
		if (scrAr > 1) 
		{
			imageURL = horizontalImageURL;
		}

		// Clearing the file name makes VideoPlayerReady report false, so a show started now takes
		// the image-only path.
		player.m_strFileName = string.Empty;

		string fname = "horizontalImage.png";
		if (orientation == Orientation.vertical) 
			fname = "verticalImage.png";

		// When updateImage is false, a cached image for this orientation is shown at once;
		// otherwise the cache is ignored and the image comes only from ImageDownloaded.
		if (!updateImage) 
		{
			if(File.Exists (Application.persistentDataPath + "/Data/" + fname))
			{
				AdsController.Instance ().Log ("!!!!!!!!!!!![VideoAds.Initialize] load local image");
				Texture2D t = LoadTexture (Application.persistentDataPath + "/Data/" + fname);
				if (t != null) {
					img.sprite = Sprite.Create (t, Rect.MinMaxRect (0, 0, (float)t.width, (float)t.height), Vector2.zero);

					imageReady = true;
				}
			}
		}

		DownloadVideo ();
	}

	private void DownloadVideo()
	{
		AdsController.Instance ().Log ("[VideoAds.DownloadVideo]");

		// The app's bundle identifier is appended to the base URL, and PreloadVideo does the same
		// for the image URL.
		string url = videoURL + Application.bundleIdentifier;

		AdsController.Instance ().Log ("[VideoAds.DownloadVideo] video url " + url);

		PreloadVideo (url);
	}

	public void DownloadError(object result)
	{
		AdsController.Instance ().Log ("[VideoAds.DownloadError]");

		WWW w = result as WWW;
		if (w == null)
			return;

		AdsController.Instance ().Log ("[DownloadError] "+ w.url + " failed:" + w.error);
	}

	public void PreloadVideo(string url)
	{
		
		AdsController.Instance ().Log ("Preload video "+url + "\n" + imageURL + Application.bundleIdentifier);

		player.m_strFileName = string.Empty;

		// Both requests start together and can finish in either order; a failure of either one
		// only reaches the log through DownloadError.
		GMADownloader.Instance ().Download (imageURL+Application.bundleIdentifier, ImageDownloaded, DownloadError);
		GMADownloader.Instance ().Download (url, VideoDownloaded, DownloadError);
	}

	private void ImageDownloaded(object result)
	{
		AdsController.Instance ().Log ("Image downloaded!!!!!!!!!!!");
		WWW w = result as WWW;

		if (w == null)
			return;

		string fname = "horizontalImage.png";
		if (orientation == Orientation.vertical) 
			fname = "verticalImage.png";

		string write_path;
		StoreFile (w, fname, out write_path);

		imageReady = true;

		Texture2D t = w.texture;
		img.sprite = Sprite.Create (t, Rect.MinMaxRect (0, 0, (float)t.width, (float)t.height), Vector2.zero);
		w.Dispose ();
	}

	private Texture2D LoadTexture(string path)
	{
		if (!File.Exists (path))
			return null;

		byte[] pngBytes = System.IO.File.ReadAllBytes (path);

		Texture2D tex = new Texture2D (2, 2, TextureFormat.RGB24, false);
		tex.LoadImage (pngBytes);

		return tex;
	}

	/// <summary>
	/// Writes the downloaded bytes to persistentDataPath/Data/fname, creating the folder and
	/// replacing any old file. On any exception it logs the error, sets write_path to empty and
	/// returns false.
	/// </summary>
	private bool StoreFile(WWW www, string fname, out string write_path)
	{
		try
		{
			if(!Directory.Exists (Application.persistentDataPath+"/Data"))
			{
				Directory.CreateDirectory(Application.persistentDataPath+"/Data");
			}
			write_path = Application.persistentDataPath +"/Data/"+fname;
			AdsController.Instance ().Log ("Store to "+write_path);
			if(File.Exists(write_path))
			{
				AdsController.Instance ().Log ("Delete file");

				// delete texture if exist
				File.Delete(write_path);
			}

			AdsController.Instance ().Log ("Write file");

			// write texture bytes to disk
			File.WriteAllBytes (write_path, www.bytes);

			return true;
		}
		catch(System.Exception ex)
		{
			AdsController.Instance ().Log ("Exception: "+ex.ToString ());
			write_path = string.Empty;
			return false;
		}
	}

	private void VideoDownloaded(object result)
	{
		AdsController.Instance ().Log ("Download finished!!!!!!!!!!!");

		WWW w = result as WWW;

		if (w == null)
			return;

		AdsController.Instance ().Log ("Try to write file "+w.size+" "+w.bytesDownloaded);

		string path = string.Empty;
		StoreFile (w, "videoad.mp4", out path);

		w.Dispose ();

		AdsController.Instance ().Log ("Loading to player file://" + path);

		// An empty path means StoreFile failed, so nothing is loaded and a later show uses the
		// image alone.
		if (path == string.Empty)
			return;

		loacalVideoPath = "file://"+path;
		player.Load (loacalVideoPath);
	}

	/// <summary>
	/// Readiness depends only on the image, because a show without a loaded video can still display
	/// the image.
	/// </summary>
	public bool IsVideoReady()
	{
		return imageReady;
	}

	/// <summary>
	/// Returns true when the player holds a file name; this class only ever clears that name, in
	/// Start, Initialize and PreloadVideo.
	/// </summary>
	private bool VideoPlayerReady()
	{
		return player.m_strFileName != string.Empty;
	}

	public void SetCallback (MediaPlayerCtrl.VideoEnd onVideoEnd)
	{
		callback = onVideoEnd;
	}

	/// <summary>
	/// The shown unskipable video.
	/// </summary>
	public void ShownUnskipableVideo()
	{
		// Shows nothing until the image is ready. Exceptions from StartShow are logged so that the
		// ad still appears.
		if (!imageReady)
			return;

		try{
		StartShow();
		} catch (System.Exception ex){ AdsController.Instance ().Log("Exception " + ex); };

		if (!VideoPlayerReady()) 
		{
			adCanvas.gameObject.SetActive (true);
			ShowImage ();
		} 
		else 
		{
			videoLength = player.GetDuration ();
			
			adCanvas.gameObject.SetActive (true);
			
			videoPlane.gameObject.SetActive (true);
			img.gameObject.SetActive (false);
			Resize (player.GetVideoWidth (), player.GetVideoHeight ());

			player.Play ();
			// No skip countdown runs on this path, so Skip stays ignored and the label shows the
			// remaining time instead.
			canSkip = false;
			StartCoroutine (ShowProgress ());
		}
	}

	/// <summary>
	/// The shown skipable video.
	/// </summary>
	public void ShownSkipableVideo(float s)
	{
		if (!imageReady)
			return;

		try{
		StartShow();
		} catch (System.Exception ex){ AdsController.Instance ().Log("Exception " + ex); };

		if (!VideoPlayerReady()) 
		{
			adCanvas.gameObject.SetActive (true);
			ShowImage ();
		} 
		else 
		{
			videoLength = player.GetDuration ();
			
			adCanvas.gameObject.SetActive (true);
			
			videoPlane.gameObject.SetActive (true);
			img.gameObject.SetActive (false);
			Resize (player.GetVideoWidth (), player.GetVideoHeight ());

			player.Play ();
			canSkip = false;
			// The skip countdown starts at s seconds, and SkipProgress must bring it to zero
			// before Skip is accepted.
			timer = s;
			StartCoroutine (SkipProgress ());
		}
	}

	/// <summary>
	/// Videos the end.
	/// </summary>
	private void VideoEnd()
	{
		player.SetVolume (0);
		ShowImage ();
	}

	/// <summary>
	/// Shows the progress.
	/// </summary>
	/// <returns>The progress.</returns>
	IEnumerator ShowProgress()
	{
		while(adCanvas.gameObject.activeSelf)
		{
			// Uses integer division, so 30000 − 12500 = 17500 shows as "17"; the loop stops once
			// Close deactivates the canvas.
			lbl.text = ((videoLength-player.GetSeekPosition())/1000).ToString ();
			yield return null;
		}
	}

	/// <summary>
	/// Skips the progress.
	/// </summary>
	/// <returns>The progress.</returns>
	IEnumerator SkipProgress()
	{
		while(timer>0)
		{
			// The clamp keeps the label from showing a negative number, and the (int) cast
			// truncates, so 4.7 seconds left reads "Skip in 4 seconds".
			timer-=Time.deltaTime;

			if (timer < 0)
				timer = 0;

			lbl.text = "Skip in " + ((int)timer).ToString () + " seconds";
			yield return null;
		}
		canSkip = true;
		lbl.text = "Skip video";
	}

	/// <summary>
	/// Skip the ad.
	/// </summary>
	public void Skip()
	{
		// Skip is ignored until SkipProgress finishes. After that, the video stops and is muted
		// and the image replaces it, but the ad stays open until Close.
		if (!canSkip)
			return;

		player.Stop ();
		player.SetVolume (0);
		ShowImage ();
	}

	/// <summary>
	/// Shows the image
	/// </summary>
	private void ShowImage()
	{
		img.gameObject.SetActive (true);
	}
	
	/// <summary>
	/// Close self this instance.
	/// </summary>
	public void Close()
	{
		img.gameObject.SetActive (false);
		adCanvas.gameObject.SetActive (false);
		// Cancels a DoStartShow still waiting out its 0.1-second delay, so a quick Close hides
		// nothing and StopShow finds objects null.
		CancelInvoke ("DoStartShow");
		StopShow ();

		if(callback!=null)
			callback.Invoke ();
	}

	/// <summary>
	/// Goes to app store url.
	/// </summary>
	public void GoToUrl()
	{
		// The URL is opened by a delayed Invoke, so Close runs first.
		Invoke ("OpenURL", 0.1f);
		Close ();
	}

	/// <summary>
	/// Opens URL.
	/// </summary>
	private void OpenURL()
	{
		Application.OpenURL (gameUrl);
	}

	#region Pause and Resume all
	/// <summary>
	/// Starts the show.
	/// </summary>
	private void StartShow()
	{
		// Restarts the 0.1-second delay, so repeated calls within that time hide the scene only
		// once.
		CancelInvoke ("DoStartShow");
		Invoke ("DoStartShow", 0.1f);
	}

	/// <summary>
	/// Does the start show.
	/// </summary>
	private void DoStartShow()
	{

		// Saved before audio is forced to full volume and unpaused and time is set to normal
		// speed, so StopShow can return the game to its earlier state.
		volume = AudioListener.volume;
		audoListenerPause = AudioListener.pause;
		timeScale = Time.timeScale;

		player.SetVolume (1);
		
		AudioListener.volume = 1;
		AudioListener.pause = false;
		Time.timeScale = 1;

		btnSndOn.SetActive (true);
		btnSndOff.SetActive (false);

		objects = RootObjects();

		states.Clear ();

		AdsController.Instance().Log ("Start Show");
		
		// Every root object gets an entry in states, including null ones, so the indexes line up
		// for StopShow; this component's object and the downloader's object stay active.
		for(int i=0;i<objects.Length;i++)
		{
			if (objects [i] == null) 
			{
				states.Add (false);
				continue;
			} 
			else 
			{
				states.Add ( objects [i].activeSelf);

				if (objects [i] == gameObject)
					continue;
				
				if (objects [i] == GMADownloader.Instance ().gameObject)
					continue;

				objects [i].SetActive (false);
			}
		}

		if (toShow != null)
			toShow.SetActive (true);


		// Turning toSwitch off and then on runs its OnDisable and OnEnable handlers again.
		toSwitch.SetActive (false); 
		toSwitch.SetActive (true);

		AdsController.Instance().Log ("Start Show 2");

	}

	/// <summary>
	/// Stops the show.
	/// </summary>
	public void StopShow()
	{
		// objects is null when no show was started or the show was already stopped, so repeated
		// calls do nothing.
		if (objects == null)
			return;

		AudioListener.volume = volume;
		AudioListener.pause = audoListenerPause;
		Time.timeScale = timeScale;

		if (toShow != null)
			toShow.SetActive (false);

		for(int i=0;i<objects.Length;i++)
		{
			if (objects [i] == null)
				continue;


			if (objects [i] == gameObject)
				continue;

			if (objects [i] == GMADownloader.Instance ().gameObject)
				continue;
			
			objects [i].SetActive (states [i]);
		}
		objects = null;
	}

	/// <summary>
	/// Gets the root objects.
	/// 
	/// https://docs.unity3d.com/ScriptReference/GameObject.html
	/// </summary>
	/// <returns>The objects.</returns>
	private GameObject[] RootObjects()
	{
		List<GameObject> list = new List<GameObject>();

		// Maps every active Transform to its root GameObject and drops duplicates, giving one
		// entry per top-level hierarchy.
		Transform[] objects = FindObjectsOfType<Transform> ();

		for (int i = 0; i < objects.Length; i++) 
		{
			GameObject o = objects [i].transform.root.gameObject;
			if(!list.Contains(o))
				list.Add (o);
		}

		return list.ToArray ();
	}

	#endregion Pause and Resume all

	/// <summary>
	/// Resize the ad video to fit the container.
	/// </summary>
	/// <param name="vw">Vw.</param>
	/// <param name="vh">Vh.</param>
	private void Resize(int vw, int vh)
	{
		int sW = Screen.width;
		int sH = Screen.height;


		float defAr = 1080f/1920f;

		float scrAr = (float)sW/(float)sH;
		float videoAr = (float)vw/(float)vh;

		float diff = defAr/scrAr;

		float width = 1080f;
		float height = 1920f;

		if (diff < 1) {
			width = 1080;
			height = width/scrAr+0.5f;
		}

		if (diff > 1) {
			height = 1920;
			width = height*scrAr+0.5f;
		}
		
		// On portrait screens the plane is turned by −90°, so sizeDelta swaps width and height and
		// scrAr becomes the plane's long side divided by its short side.
		if(scrAr<1)
		{
			videoPlane.rotation = Quaternion.Euler (0, 0, -90);
			videoPlane.sizeDelta = new Vector2 (height, width);

			scrAr = height/width;
		}
		else
		{
			videoPlane.rotation = Quaternion.Euler (0, 0, 0);
			videoPlane.sizeDelta = new Vector2 (width, height);
			scrAr = width/height;
		}

		// For example, a 1920x1080 video on a 1080x2400 screen gives a rotated 1920x864.5 plane
		// with scrAr 2.221 and videoAr 1.778; the ratio is 1.249, so the x scale is 0.80.
		if (scrAr/videoAr < 1) 
		{
			
			videoPlane.localScale = new Vector3 (1, scrAr/videoAr, 1);
		} 
		else 
		{
			
			videoPlane.localScale = new Vector3 (videoAr/scrAr, 1, 1);
		}
	}

	/// <summary>
	/// Mutes the video sound.
	/// </summary>
	public void SoundOff()
	{
		player.SetVolume (0);
	}

	/// <summary>
	/// Unmutes the video sound.
	/// </summary>
	public void SoundOn()
	{
		player.SetVolume (1);
	}
}
