/*
 * Counts down from timer, showing whole seconds left and switching to the alert color under ten.
 * At zero it shows a large ad and the menu, and Continue adds timerNew seconds after a rewarded
 * video, then hides the menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class Timer : MonoBehaviour {
    public Text lblTimer;
    public GameObject menu;
    public Color normalColor;
    public Color alertColor;
    public float timer = 90;
    public float timerNew = 90;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        // Once expired, the count stays frozen until AddTime raises it above zero.
        if(timer<=0) {            
            return;

        }

        timer -= Time.deltaTime;

        if(lblTimer!= null){
            // Rounds to the nearest second, so 9.6 shows 10 and 9.4 shows 9.
            lblTimer.text=((int)(timer+0.5f)).ToString();
            if(timer<10){
               lblTimer.color = alertColor;
            }else{
                lblTimer.color = normalColor;
            }
        }

        if(timer<=0){            
            AdsController.Instance().TryToShowLargeBanner();
            menu.SetActive(true);
        }

	}

    public void Continue()
    {
        AdsController.Instance().onVideoFinished = Add90Sec;
        AdsController.Instance().TryToShowVideoBanner();
    }

    void Add90Sec()
    {
        AddTime(timerNew);
        menu.SetActive(false);
    }

    public void AddTime(float t){

        timer+= t;
    }
	
}
