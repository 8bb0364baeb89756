/*
 * Starts a fade to the named scene when the attached Button2D is tapped or joystick button 0 is
 * pressed.
 */
using UnityEngine;

public class GoButton : MonoBehaviour {
	#region Public members
	public string nextSceneName="MapScene";
	#endregion
	
	#region Monobehavior functions
	void Update () {
		if(GetComponent<Button2D>().IsTapped()||Input.GetKeyDown(KeyCode.JoystickButton0)){
			
			SceneTransitionManager.StartFadeToNextScreen(nextSceneName, false);
		}
	}
	#endregion
}
