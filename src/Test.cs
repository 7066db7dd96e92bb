/*
 * Downloads one resource at Start through GMADownloader and shows the texture it returns as the
 * sprite of sr.
 */
using UnityEngine;

public class Test : MonoBehaviour {

	public SpriteRenderer sr;

	// Use this for initialization
	void Start () {

		GMADownloader.Instance ().Download ("http://ads.example/get/ads/", Downloaded, null);

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	private void Downloaded(object res)
	{
		WWW w = res as WWW;

		if (w == null)
			return;


		Texture2D t = w.texture;
		Debug.Log ("Downloaded " + (t == null));


		// The sprite covers the whole texture, with its pivot at the bottom-left corner.
		sr.sprite = Sprite.Create (t, Rect.MinMaxRect (0, 0, (float)t.width, (float)t.height), Vector2.zero);

		Debug.Log (w.text);

	}
}
