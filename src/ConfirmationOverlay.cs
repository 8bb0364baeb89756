/*
 * Shows a confirm-or-cancel prompt. ShowConfirmation activates it, fills the title and body text
 * and stores optional callbacks. Update then runs the callback of whichever button is tapped and
 * hides the overlay.
 */
using UnityEngine;

public class ConfirmationOverlay : MonoBehaviour {

	public ButtonIn3D confirmButton;
	public ButtonIn3D cancelButton;

	private OnButtonClicked onConfirmClicked;
	private OnButtonClicked onCancelClicked;

	public delegate void OnButtonClicked();

	// Update is called once per frame
	void Update () {
		// A null callback just closes the overlay.
		if (confirmButton.IsTapped()) {
			if (onConfirmClicked != null)
				onConfirmClicked();
			gameObject.SetActive(false);
		}
		if (cancelButton.IsTapped()) {
			if (onCancelClicked != null)
				onCancelClicked();
			gameObject.SetActive(false);
		}
	}

	public void ShowConfirmation(string title, string bodyText, bool hideCancelButton, OnButtonClicked onConfirmClicked = null, OnButtonClicked onCancelClicked = null) {
		gameObject.SetActive(true);
		// The first child holds the title and falls back to "Are you sure?" when it is empty. The
		// second child holds the body.
		if (title != string.Empty)
			transform.GetChild(0).GetComponent<TextMesh>().text = title;
		else
			transform.GetChild(0).GetComponent<TextMesh>().text = "Are you sure?";
		if (bodyText != string.Empty)
			transform.GetChild(1).GetComponent<TextMesh>().text = bodyText;
		else
			transform.GetChild(1).GetComponent<TextMesh>().text = string.Empty;

		this.onConfirmClicked = onConfirmClicked;
		this.onCancelClicked = onCancelClicked;

		cancelButton.gameObject.SetActive(true);
		confirmButton.gameObject.SetActive(true);

		if (hideCancelButton)
			cancelButton.gameObject.SetActive(false);
	}
}
