/*
 * When onlyShowOnIOS is set, hides its object everywhere except the iPhone player and the macOS
 * editor.
 */
using UnityEngine;

public class ExitLevelButton : MonoBehaviour {
	public bool onlyShowOnIOS = true;

	// Use this for initialization
	void Start () {
		if (onlyShowOnIOS && Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.OSXEditor) {
			gameObject.SetActive (false);
		}
	}
}
