/*
 * Title screen logic in which a button loads scene 1, while Escape asks the ads controller for a
 * rewarded video and quits once it finishes.
 */
using UnityEngine;

public class StartController : MonoBehaviour
{
    
    void Start () {

    }

    // Update is called once per frame
    void Update ()
    {
        if (Input.GetKey(KeyCode.Escape))
        {

            Function();

        }
    }

 

    public void NewStart(){
		Application.LoadLevel (1);
	}

   

    public void Function()
    {
        AdsController.Instance().onVideoFinished = VideoFinished;
        AdsController.Instance().TryToShowVideoBanner();
    }

    public void VideoFinished()
    {
        Application.Quit();
    }

}
