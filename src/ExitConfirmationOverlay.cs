/*
 * Shows a modal exit prompt whose buttons are chosen by tap, by vertical input plus Attack, or by
 * Escape. Start stores the single instance in a static field and hides it, so Show only works
 * after that Start has run. Show records the calling manager, and Update reports the player's
 * choice back to it.
 */
using UnityEngine;

public class ExitConfirmationOverlay : MonoBehaviour {
	private static ExitConfirmationOverlay instance;

	private Button2D exitButton;
	private Button2D continueButton;
	
	private Button2D selectedButton;
	private static ExitConfirmationManager manager;

	// Use this for initialization
	void Start () {
		instance = this;
		
		Transform t;
		t = transform.Find ("ExitButton");
		if (t) {
			exitButton = t.gameObject.GetComponent<Button2D>();
		}
		
		t = transform.Find ("ContinueButton");
		if (t) {
			continueButton = t.gameObject.GetComponent<Button2D>();
		}
		
		gameObject.SetActive(false);
		
		selectedButton = continueButton;
	}
	
	bool IsButtonChosen(Button2D button) {
		// A button counts as chosen when it is tapped, or when it is the highlighted button and
		// either Attack input goes down.
		return button.IsTapped () || 
				(button == selectedButton && (Input.GetButtonDown ("Attack") || Input.GetButtonDown("Attack2")));
	}
	
	// Update is called once per frame
	void Update () {
		// Input within ±0.1 leaves the highlight as it is. Up highlights Continue and down
		// highlights Exit.
		if (Input.GetAxis("Vertical") > 0.1f || Input.GetAxis("Vertical2") > 0.1f || Input.GetAxis("VerticalArrows") > 0.1f) {
			selectedButton = continueButton;	
		} else if (Input.GetAxis("Vertical") < -0.1f || Input.GetAxis("Vertical2") < -0.1f || Input.GetAxis ("VerticalArrows") < -0.1f) {
			selectedButton = exitButton;
		}
		
		exitButton.GetComponent<GUITexture>().color = new Color(0.3f,0.3f,0.3f,0.3f);
		continueButton.GetComponent<GUITexture>().color = new Color(0.3f,0.3f,0.3f,0.3f);
		selectedButton.GetComponent<GUITexture>().color = Color.white;
		
		if (continueButton && IsButtonChosen (continueButton)) {
			gameObject.SetActive (false);
			manager.Resume ();
		} else if ((exitButton && IsButtonChosen (exitButton)) || Input.GetKeyDown(KeyCode.Escape)) {
            if (Application.loadedLevelName == topSceneName) {
                Application.Quit();
            } else {
                manager.ExitScene();
				SceneTransitionManager.StartFadeToNextScreen(backSceneName, false);
            }
		}
	}
	
	public string topSceneName = "TitleScene";
	public string backSceneName = "TitleScene";
	
	public static void Show(ExitConfirmationManager hostManager) {
		manager = hostManager;
		instance.gameObject.SetActive(true);
	}
}
