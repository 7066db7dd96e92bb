using UnityEngine;

/// <summary>
/// Initializes Unity Ads through the helper when this object starts.
/// </summary>
public class UnityAdsExample: MonoBehaviour
{
	// Use this for initialization
	void Start () {
		// At some point early in your game, initialize Unity Ads:
		UnityAdsHelper.Initialize();
	}


}
