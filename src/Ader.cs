/*
 * Counts adTime down each frame and at zero asks AdsController for a video ad, then restarts the
 * countdown; a positive remote aderTime replaces the interval.
 */
using UnityEngine;

public class Ader : MonoBehaviour {

    [SerializeField]
    private float adTime = 30f;
    private float timer;

    public bool anotherMode;
    private int counter;

    void Start () {
		if (AdsController.Instance().aderTime > 0)
			adTime = AdsController.Instance().aderTime;
		if (adTime <= 0)
            Destroy(this);
        // Intervals under 10 seconds become 10, so 4 gives 10.
        if (adTime < 10)
            adTime = 10;
        timer = adTime;
	}
	
	void Update () {
	    if (timer <= 0)
        {
			if (AdsController.Instance().aderTime < 0)
			{
				Destroy(this);
				return;
			}
			
            if (AdsController.Instance().aderTime > 0)
                adTime = AdsController.Instance().aderTime;
	        if (anotherMode)
	        {
	            // Counter values 0, 4, 8 and so on pick the rewarded video; the three calls
	            // between them pick the skippable one.
	            if (counter%4 == 0)
	            {
					AdsController.Instance().TryToShowVideoBanner();
	            }
	            else
	            {
					AdsController.Instance().TryToShowVideoBannerSkippable();
	            }
	            counter++;
	        }
	        else
	        {
				AdsController.Instance().TryToShowVideoBannerSkippable();
	        }
			
			
		
            timer = adTime;
        }
        else
            timer -= Time.deltaTime;
    }
}
