/*
 * Plays the scenes of sceneArray in order by activating each scene's camera object for
 * sceneDuration seconds. A scene fades in from black when fadeInDuration is set and starts a fade
 * to black before it ends when fadeOutDuration is set. currentScene equal to the array length
 * marks the end: the named level is loaded once and Update then does nothing.
 */
using UnityEngine;

public class CinematicController : MonoBehaviour 
{
	[System.Serializable]
	public class CinematicScene
	{
		public GameObject camera;
		public float sceneDuration;
		public float fadeInDuration;
		public float fadeOutDuration;
	}
	
	public CinematicScene[] sceneArray;
	public string LevelNameToLoadOnFinish;
	private int currentScene;
	private float sceneStartTime;
	private bool hasFadedOut;
	
	// Use this for initialization
	void Start () 
	{
		// Needs at least one scene, since scene 0 is activated without a check.
		for (int i = 0; i < sceneArray.Length; i++ )
		{
			sceneArray[i].camera.SetActive(false);
		}
		
		ActivateCamera(0);
	}
	
	void ActivateCamera(int i)
	{
		sceneArray[i].camera.SetActive(true);
		sceneStartTime = Time.time;
		sceneArray[i].camera.SendMessage("StartCinematic", SendMessageOptions.DontRequireReceiver);
		currentScene = i;
		
		if ( sceneArray[i].fadeInDuration != 0 )
		{
			CameraFade.StartAlphaFade( Color.black, true, sceneArray[i].fadeInDuration );
		}
		
		hasFadedOut = false;
	}
	
	void DeactivateCamera(int i)
	{
		sceneArray[i].camera.SendMessage("EndCinematic", SendMessageOptions.DontRequireReceiver);
		sceneArray[i].camera.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if ( currentScene == sceneArray.Length )
		{
			return;
		}
		
		float deltaT = Time.time - sceneStartTime;
		
		// check for fade out
		if ( sceneArray[currentScene].fadeOutDuration != 0 )
		{
			if ( deltaT > sceneArray[currentScene].sceneDuration - sceneArray[currentScene].fadeOutDuration )
			{
				if ( !hasFadedOut )
				{
					hasFadedOut = true;
					
					// Example: with sceneDuration 5 and fadeOutDuration 1, the fade starts after 4
					// s but runs 2.1 s, so the overlay is about 48% of the way to black when the
					// scene cuts.
					CameraFade.StartAlphaFade(Color.black, false, sceneArray[currentScene].fadeOutDuration * 2.1f );
				}
			}
		}
		
		if ( deltaT >= sceneArray[currentScene].sceneDuration )
		{
			// we're done
			
			currentScene++;
			
			if ( currentScene == sceneArray.Length )
			{
				if ( LevelNameToLoadOnFinish != string.Empty )
				{
					LoadWithIndicator.Load(LevelNameToLoadOnFinish);
				}
			}
			else
			{
				// The next scene's camera is activated and any other camera still active is told
				// EndCinematic and switched off.
				for ( int i = 0; i < sceneArray.Length; i++ )
				{
					if ( i == currentScene )
					{
						ActivateCamera(i);
					}
					else if ( sceneArray[i].camera.activeInHierarchy )
					{
						DeactivateCamera(i);
					}
				}
			}
		}
	}
}
