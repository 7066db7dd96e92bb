/*
 * Level selection screen that reads the saved "lvl" preference on start and unlocks buttons by
 * swapping their sprite and enabling them. Escape loads scene 0, and finishing a rewarded video
 * raises the saved level by one and refreshes the buttons.
 */
using UnityEngine;
using UnityEngine.UI;


public class SelectLevel : MonoBehaviour{

	public Image[]bLvl;
	public Button[]buttonLevel;
	public Sprite opLvl;
	public Sprite lockLvl;
	int lvl;
    public static SelectLevel inst;

	
	void Start () {
        inst = this;
		ChekLvl ();
	}



	void ChekLvl(){
		lvl = PlayerPrefs.GetInt ("lvl");

		// Unlocks indices 0 through lvl, clamped to both arrays, so lvl 2 opens three buttons;
		// later buttons keep their scene state.
		for (int t= 0; t<= lvl && t < bLvl.Length && t < buttonLevel.Length; t++) {
			bLvl[t].sprite = opLvl;
			buttonLevel[t].interactable =true;
		}              
	}

	void Update () {
        if (Input.GetKey(KeyCode.Escape))
        {
			Application.LoadLevel(0);
		}
	}

    public void OpenLevel(){
		Application.LoadLevel (2);
	}

    public void Function()
    {
        AdsController.Instance().onVideoFinished = VideoFinished;
        AdsController.Instance().TryToShowVideoBanner();
    }

    public void VideoFinished()
    {
		lvl++;
		 PlayerPrefs.SetInt("lvl",lvl);
        ChekLvl();
    }
}
