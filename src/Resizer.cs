/*
 * Sizes and rotates rt once in Awake so a 1080x1920 reference area matches the screen's aspect
 * ratio, turning it by −90° on portrait screens.
 */
using UnityEngine;

/// <summary>
/// Resizer.
/// </summary>
public class Resizer : MonoBehaviour {

	public RectTransform rt;

	/// <summary>
	/// Awake this instance.
	/// Screen Scaling to UI 
	/// 1920x1080
	/// 9:16
	/// </summary>
	void Awake()
	{
		int sW = Screen.width;
		int sH = Screen.height;


		float defAr = 1080f/1920f;

		float scrAr = (float)sW/(float)sH;
		float diff = defAr/scrAr;

		float width = 1080f;
		float height = 1920f;

		// For example, on a 1920x1080 screen scrAr is 1.778 and diff is 0.316, so height =
		// 1080/1.778 + 0.5 ≈ 608 and the size becomes (1080, 608).
		if (diff < 1) {
			width = 1080;
			height = width/scrAr+0.5f;
		}

		if (diff > 1) {
			height = 1920;
			width = height*scrAr+0.5f;
		}

		if(scrAr<1)
		{
			rt.rotation = Quaternion.Euler (0, 0, -90);
			rt.sizeDelta = new Vector2 (height, width);
		}
		else
		{
			rt.rotation = Quaternion.Euler (0, 0, 0);
			rt.sizeDelta = new Vector2 (width, height);
		}

		Debug.Log (sW +" "+ sH +" "+ width +" "+ height);
		Debug.Log (defAr +" "+ scrAr +" "+ diff);
		Debug.Log ("Size " + rt.sizeDelta);
	}

	// Update is called once per frame
	void Update () {
	
	}
}
