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


		Debug.Log ("Downloaded " + (w.texture == null));


		sr.sprite = Sprite.Create (w.texture, Rect.MinMaxRect (0, 0, (float)w.texture.width, (float)w.texture.height), Vector2.zero);

		Debug.Log (w.text);

	}
}
