/*
 * Wraps one MediaPlayerCtrl behind a static singleton. It adds a texture reset on load and plane
 * hiding on pause and stop, and passes the current file name to handler delegates when the player
 * reports ready, first frame or end.
 */
using UnityEngine;
using UnityEngine.UI;

public class VideoPlayer : MonoBehaviour {

	private static VideoPlayer instance;

	public MediaPlayerCtrl videoPlayerPref;
	public MediaPlayerCtrl videoPlayer;
	public Renderer videoPlane;

	public Texture transparent;

	private string currentFile;

	public delegate void Handler(string file);
	public Handler onReadyHandlers;
	public Handler onEndHandlers;
	public Handler onFirstFrameReadyHandlers;

	public Text lblLbl;

	public static VideoPlayer Instance()
	{
		return instance;
	}

	void Awake()
	{
		// A second copy destroys only this component, not its GameObject, and Instance keeps
		// returning the first copy.
		if (instance == null)
			instance = this;
		else
			Destroy (this);
	}

	void Start()
	{
		videoPlayer.OnEnd += OnEnd;
		videoPlayer.OnReady += OnReady;
		videoPlayer.OnVideoFirstFrameReady += OnVideoFirstFrameReady;
	}

	void Update()
	{
		if (videoPlane != null) 
		{
			// Every frame, the debug label shows ten times the plane's local scale.
			if (lblLbl != null)
				lblLbl.text = (10 * videoPlane.gameObject.transform.localScale).ToString ();
		}
	}

	public void Load(string file)
	{
		videoPlane.enabled = true;

		videoPlayer.Stop ();

		// The target texture is set to transparent before loading, which clears the previous
		// video's picture.
		videoPlayer.m_TargetMaterial[0].GetComponent<Renderer>().material.mainTexture = transparent;
		videoPlayer.Load (file);
	}

	public void Play(int pos = 0, bool hidePlane = false)
	{
		videoPlane.enabled = true;

		videoPlayer.Play ();
		// Playback starts and then jumps to pos, so Play(savedPos) continues from where Pause left
		// off.
		videoPlayer.SeekTo (pos);
	}

	public void Resume()
	{
		videoPlayer.Play ();
	}

	public int Pause(bool hidePlane = true)
	{
		if (hidePlane) 
		{
			videoPlane.enabled = false;
		}
		// The position is read before pausing and returned for a later Play or SeekTo.
		int pos = videoPlayer.GetSeekPosition ();

		videoPlayer.Pause ();

		return pos;
	}

	public void Stop(bool hidePlane = true)
	{
		if (hidePlane)
			videoPlane.enabled = false;
		videoPlayer.Stop ();
	}

	/// <summary>
	/// Tears down the old player and builds a new one from videoPlayerPref. It points the new
	/// player at videoPlane, turns autoplay off and subscribes the three events again.
	/// </summary>
	private void CreateNewPlayer()
	{
		if (videoPlayer != null) 
		{
			videoPlayer.Stop ();

			videoPlayer.m_TargetMaterial [0].GetComponent<Renderer> ().material.mainTexture = transparent;
			Destroy (videoPlayer.gameObject);
		}
		
		videoPlayer = Instantiate<MediaPlayerCtrl> (videoPlayerPref);
		videoPlayer.m_TargetMaterial[0] = videoPlane.gameObject;
		videoPlayer.m_TargetMaterial [0].GetComponent<Renderer> ().material.mainTexture = transparent;
		videoPlayer.m_bAutoPlay = false;

		videoPlayer.OnEnd += OnEnd;
		videoPlayer.OnReady += OnReady;
		videoPlayer.OnVideoFirstFrameReady += OnVideoFirstFrameReady;
	}
	
	private void OnEnd()
	{
		if(onEndHandlers!=null)
			onEndHandlers.Invoke (videoPlayer.m_strFileName);
	}

	private void OnReady()
	{
		if(onReadyHandlers!=null)
			onReadyHandlers.Invoke (videoPlayer.m_strFileName);
	}

	private void OnVideoFirstFrameReady()
	{
		if (onFirstFrameReadyHandlers != null)
			onFirstFrameReadyHandlers.Invoke (videoPlayer.m_strFileName);
	}

	public void SeekTo(int pos)
	{
		videoPlayer.SeekTo (pos);
	}

	public int GetSeekPosition()
	{
		return videoPlayer.GetSeekPosition ();
	}

	public int GetVideoHeight()
	{
		return videoPlayer.GetVideoHeight ();
	}

	public int GetVideoWidth()
	{
		return videoPlayer.GetVideoWidth ();
	}

	public void SetVideoScale(Vector3 scale)
	{
		videoPlane.transform.localScale = scale;
	}

	public MediaPlayerCtrl.MEDIAPLAYER_STATE GetState()
	{
		return videoPlayer.GetCurrentState ();
	}

	public float GetGOScale()
	{
		return 1;
	}
}
