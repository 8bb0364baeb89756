/*
 * Pauses play by setting the global time scale to zero and resumes it with the speed saved at
 * pause time. The state is static, so any code can pause, resume or check it. Start clears the
 * pause and turns the pause button off until other code sets isPauseButtonEnabled. Focus loss and
 * the exit confirmation also pause. While paused, OnGUI draws a centred 256-pixel button that
 * resumes play when pressed.
 */
using UnityEngine;

public class PauseManager : MonoBehaviour
{
	public Texture2D pauseButtonTexture;
	public static bool isPauseButtonEnabled = true;
	public static bool IsPaused { get; private set; }
	
	private static float gameSpeedBeforePause;

	Button2D pauseButton;

	// Use this for initialization
	void Start ()
	{
		IsPaused = false;
		isPauseButtonEnabled = false;
		pauseButton = GameObject.Find("PauseButton").GetComponent<Button2D>();

		pauseButton.gameObject.SetActive(false);
	}

	void OnApplicationFocus(bool hasFocus)
	{
		if (!hasFocus && Time.time>0)
		{
			DoPause();
		}
	}
	
	// The exit confirmation (ExitConfirmationManager on this object) pauses while it shows.
	void ExitConfirmationShow()
	{
		DoPause();
	}

	void ExitConfirmationResume()
	{
		DoUnpause();
	}

	void ExitConfirmationExitScene()
	{
		DoUnpause();
	}
	
	public static void DoUnpause()
	{
		if (IsPaused)
		{
			IsPaused = false;
			Time.timeScale = gameSpeedBeforePause;
		}
	}
	
	public static void DoPause()
	{
		if (!IsPaused)
		{
			IsPaused = true;
			
			// A stopped time scale is not saved, so the speed stored by an earlier pause is kept
			// for resuming.
			if (Time.timeScale != 0)
			{
				gameSpeedBeforePause = Time.timeScale;
			}
			
			Time.timeScale = 0;
		}
	}

	private void OnGUI()
	{
		pauseButton.gameObject.SetActive(false);

		if (IsPaused)
		{
			Time.timeScale = 0;
			
			// Real time is used because the time scale is zero. At 1.3 s, (int)2.6 = 2 is even, so
			// the texture shows; at 1.6 s, 3 is odd, so the text shows.
			if ((int)(Time.realtimeSinceStartup*2)%2==0)
			{
				if (GUI.Button(new Rect(Screen.width/2-128, Screen.height/2-128, 256, 256), pauseButtonTexture))
				{
					DoUnpause();
				}
			}
			else
			{
                if (GUI.Button(new Rect(Screen.width/2-128, Screen.height/2-128, 256, 256), "tap to continue"))
				{
					DoUnpause();
				}
			}
		}
		else if (isPauseButtonEnabled)
		{
			pauseButton.gameObject.SetActive(true);

			if (pauseButton.IsTapped())
			{
				DoPause();
			}
		}
	}

	private void OnDestroy()
	{
		if (Time.timeScale==0)
		{
			Time.timeScale = gameSpeedBeforePause;
		}
	}
}
