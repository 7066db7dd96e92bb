using UnityEngine;

/// <summary>
/// Opens one of two inspector-set links, for UI buttons.
/// </summary>
public class GoToURL : MonoBehaviour {

    public string url, url2;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void Go()
    {
        Application.OpenURL(url);
    }

    public void Go2()
    {
        Application.OpenURL(url2);
    }
}
