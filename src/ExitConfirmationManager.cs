/*
 * Spawns the exit prompt and opens it on Escape or a tap on the scene's exit button. The prompt
 * later calls ExitScene or Resume, which pass the choice on as messages to this object's
 * components.
 */
using UnityEngine;

public class ExitConfirmationManager : MonoBehaviour {
	private Button2D exitLevelButton;
	private ButtonIn3D exitLevelButton3D;

	// Use this for initialization
	void Start () {
		GameObject exitConfirmationOverlay = Resources.Load ("ExitConfirmationOverlay") as GameObject;
		if (exitConfirmationOverlay) {
			Instantiate (exitConfirmationOverlay);
		} else {
			Debug.LogError ("ExitConfirmationOVerlay - NOT FOUND IN RESOURCES!");
		}
		
		ExitLevelButton levelButton = FindObjectOfType<ExitLevelButton>();
		if (levelButton) {
			// The exit button may be a Button2D or, failing that, a ButtonIn3D, and only one of
			// them is kept.
			exitLevelButton = levelButton.gameObject.GetComponent<Button2D>();
			if (!exitLevelButton) {
				exitLevelButton3D = levelButton.gameObject.GetComponent<ButtonIn3D>();
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown (KeyCode.Escape) || 
			(exitLevelButton && exitLevelButton.IsTapped()) ||
			(exitLevelButton3D && exitLevelButton3D.IsTapped(false))) {
				
				SendMessage ("ExitConfirmationShow", SendMessageOptions.DontRequireReceiver);
				ExitConfirmationOverlay.Show (this);
			}
	}
	
	public void ExitScene ()
    {
		// Unlike the show message, these sends require a receiver, and Unity logs an error if none
		// exists.
		SendMessage ("ExitConfirmationExitScene");
	}
	
	public void Resume () {
		SendMessage ("ExitConfirmationResume");
	}
}
