/*
 * Runs the intro, win and lose overlays, which it finds by name in the scene. Static accessors and
 * a shared isSequenceRunning flag let other code show the overlays and check whether a sequence is
 * playing. Awake shows the intro and hides the other two. Tapping the Go button or pressing
 * joystick button 0 hides the intro. The win and lose sequences are coroutines that the caller
 * must start. Each one slides its overlay in by setting the MoveTo target, waits 4 s, slides it up
 * to y 18, and deactivates it half a second later.
 */
using UnityEngine;
using System.Collections;

public class GameOverlayManager : MonoBehaviour {
	/// <summary>
	/// A character passed to SetIntroOverlayAttributes is renamed to this, so a later call can find
	/// it and replace it.
	/// </summary>
	private const string DialogCharacterName = "DialogCharacter";
		
	/// <summary>
	/// These are static, so each Awake overwrites them with the objects from its own scene.
	/// </summary>
	private static GameObject _introOverlay;	
	private static GameObject _winOverlay;
	private static GameObject _loseOverlay;
	
	private Button2D goButton;

	#region Properties
	public static GameObject introOverlay { 
		get { return _introOverlay; } 
	}
	
	public static GameObject winOverlay { 
		get { return _winOverlay; } 
	}
	
	public static GameObject loseOverlay { 
		get { return _loseOverlay; }
	}	
	#endregion
	
	void Awake() {
		isSequenceRunning = false;
		
		_introOverlay = GameObject.Find("LevelIntroOverlay");
		_winOverlay = GameObject.Find("LevelWinOverlay");
		_loseOverlay = GameObject.Find("LevelLoseOverlay");
		// Awake needs all three overlays and a GoButton child to exist. If any is missing, Find
		// returns null and the calls that follow throw.
		goButton = _introOverlay.transform.Find("GoButton").GetComponent<Button2D>();
		
		// ShowIntroOverlay sets isSequenceRunning, so a sequence counts as running from the start
		// of the scene until the intro is hidden.
		ShowIntroOverlay();
		
		winOverlay.SetActive(false);
		loseOverlay.SetActive(false);
	}
	
	/// <summary>
	/// The title is always replaced. An empty objective or null highlight leaves the current
	/// content in place.
	/// </summary>
	public static void SetIntroOverlayAttributes(string title, string objective = "", Texture highlight = null, GameObject character = null) {
		if (introOverlay) {
			introOverlay.transform.Find("IntroTitleText").GetComponent<GUIText>().text = title;
			if (objective != string.Empty) {
				introOverlay.transform.Find("LevelObjectiveText").GetComponent<GUIText>().text = objective;
			}
			if (highlight != null) {
				introOverlay.transform.Find("HighlightQuad").GetComponent<Renderer>().material.mainTexture = highlight;
			}
			if (character != null) {
				character.transform.parent = introOverlay.transform;
				character.transform.localPosition = Vector3.zero;
				character.name = DialogCharacterName;
				
				// The character was just parented last, so Find returns an earlier child with the
				// same name when one exists. The character takes that child's world position, and
				// the child is destroyed. With no earlier child Find returns the character itself.
				Transform dialogCharacter = introOverlay.transform.Find(DialogCharacterName);
				if (dialogCharacter && dialogCharacter != character.transform) {
					character.transform.position = dialogCharacter.position;
					
					GameObject.Destroy(dialogCharacter.gameObject);
				}
			}
		}
	}

	public static void ShowIntroOverlay() {
		if (introOverlay) {
			introOverlay.SetActive(true);
			introOverlay.GetComponent<MoveTo>().MoveInToNewPosition(new Vector3(0.0f, 0.0f, 0.0f), -1.0f);
			GameOverlayManager.isSequenceRunning = true;
		}
	}
	
	void Update() {
		// Each tap starts a new coroutine. HideIntroOverlay returns at once when the intro is
		// already inactive.
		if ((goButton && goButton.IsTapped()) || Input.GetKeyDown(KeyCode.JoystickButton0)) {			
			StartCoroutine(HideIntroOverlay());
		}
	}
	
	public static bool isSequenceRunning { get; private set; }
	
	public static bool isIntroSequenceRunning { 
		get {
			// This is only true while the intro itself is still shown.
			return isSequenceRunning && introOverlay.activeSelf;
		}
	}
	
	public static IEnumerator HideIntroOverlay() {
		if (introOverlay && introOverlay.activeSelf) {
			isSequenceRunning = true;

			// The half-second wait gives MoveTo time to slide the overlay up before it is
			// deactivated.
			introOverlay.GetComponent<MoveTo>().moveToTargetPosition = new Vector3(0.0f, 18.0f, 0.0f);
			yield return new WaitForSeconds(.5f);

			introOverlay.SetActive(false);
			isSequenceRunning = false;
		}
	}						
	
	public static IEnumerator DoWinSequence(string winText = "", int awardLevel = 0) {
		isSequenceRunning = true;
		
		// Bring in the overlay
		winOverlay.GetComponent<MoveTo>().moveToTargetPosition = new Vector3(0.0f, 0.0f, 0.0f);
		winOverlay.SetActive(true);

		// Overlay logic
		if (winText != string.Empty) {
			winOverlay.transform.Find("WinText").GetComponent<GUIText>().text = winText;
		}
		// Levels of 3 or more show only Award3, 2 and 1 show their own award, and 0 or less hide
		// all three. For example, 5 shows Award3.
		if (awardLevel >= 3) {
			winOverlay.transform.Find("Award3").gameObject.SetActive(true);
			winOverlay.transform.Find("Award2").gameObject.SetActive(false);
			winOverlay.transform.Find("Award1").gameObject.SetActive(false);
		} else if (awardLevel == 2) {
			winOverlay.transform.Find("Award3").gameObject.SetActive(false);
			winOverlay.transform.Find("Award2").gameObject.SetActive(true);
			winOverlay.transform.Find("Award1").gameObject.SetActive(false);
		}  else if (awardLevel == 1) {
			winOverlay.transform.Find("Award3").gameObject.SetActive(false);
			winOverlay.transform.Find("Award2").gameObject.SetActive(false);
			winOverlay.transform.Find("Award1").gameObject.SetActive(true);
		} else {
			winOverlay.transform.Find("Award3").gameObject.SetActive(false);
			winOverlay.transform.Find("Award2").gameObject.SetActive(false);
			winOverlay.transform.Find("Award1").gameObject.SetActive(false);
		}
		
		// Sleep
		yield return new WaitForSeconds(4);

		// Hide the overlay
		winOverlay.GetComponent<MoveTo>().moveToTargetPosition = new Vector3(0.0f, 18.0f, 0.0f);
		yield return new WaitForSeconds(.5f);
		
		winOverlay.SetActive(false);			
		isSequenceRunning = false;
	}
	
	public static IEnumerator DoLoseSequence(string text = "") {
		// The flag stays true for the whole sequence of about 4.5 s.
		isSequenceRunning = true;
		
		// Bring in the overlay
		loseOverlay.GetComponent<MoveTo>().moveToTargetPosition = new Vector3(0.0f, 0.0f, 0.0f);
		loseOverlay.SetActive(true);

		// Overlay logic
		if (text != string.Empty) {
			loseOverlay.transform.Find("LoseText").GetComponent<GUIText>().text = text;
		}		
		
		// Sleep
		yield return new WaitForSeconds(4);

		// Hide the overlay
		loseOverlay.GetComponent<MoveTo>().moveToTargetPosition = new Vector3(0.0f, 18.0f, 0.0f);
		yield return new WaitForSeconds(.5f);
		
		loseOverlay.SetActive(false);
		isSequenceRunning = false;
	}
}
