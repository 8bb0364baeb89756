/*
 * Runs the splash screen. Start sets perspective transparency sorting, selects the large Android
 * activity indicator and starts a CameraFade alpha fade with black. About four seconds after the
 * first Update, it leaves once for NextLevelName, either through SceneTransitionManager with the
 * indicator running or directly through LoadWithIndicator.
 */
using UnityEngine;

public class SplashSceneController : MonoBehaviour
{
	public string NextLevelName = "IntroScene";
	
    bool hasFaded = false;
    bool isRunning = false;
    float startTime;
    float fadeOutTime = 4.0f;

    public bool fadeOut = true;

	void Start()
	{
		Camera.main.transparencySortMode = TransparencySortMode.Perspective;
        Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
        CameraFade.StartAlphaFade(Color.black, true, 2, 0);
    }
    void Update ()
	{
        if (!isRunning)
        {
            isRunning = true;
            // Timing starts at the first Update rather than in Start.
            startTime = Time.time;
        }
        // hasFaded makes the scene change run only once.
        if (!hasFaded && Time.time - startTime > fadeOutTime)
        {
            hasFaded = true;
            if (fadeOut)
            {
                Handheld.StartActivityIndicator();
                SceneTransitionManager.StartFadeToNextScreen(NextLevelName, false);
            }
            else
            {
                LoadWithIndicator.Load(NextLevelName);
            }
        }
	}
}
