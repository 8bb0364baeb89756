/*
 * Each frame shows the player's money and scrolls the overlay's list from the optional on-screen
 * up and down buttons or from the keyboard.
 */
using UnityEngine;

public class GenericOverlay : MonoBehaviour {
	/// <summary>
	/// Used without a null check, unlike the two optional buttons.
	/// </summary>
	public TextMesh moneyIndicator;
	public GameObject currencyIcon;
	public ScrollingList scrollingList;
	public ButtonIn3D upButton;
	public ButtonIn3D downButton;
	
	void Update () {
		moneyIndicator.text = CapGameManager.instance.currencySymbol + CapUtility.NumberToNamedString(CapGameManager.money, true);
		if (upButton) {
			// orthographicSize is half the view height, and multiplying by the aspect gives half
			// the width, so -screenRightBorder is the left edge; each button sits two thirds of
			// its scale in from that edge.
			float screenRightBorder = (ViewManager.instance.uiCamera.orthographicSize) * Screen.width/Screen.height;
			Vector3 newPos = upButton.transform.position;
			newPos.x = -screenRightBorder + upButton.transform.localScale.x * 2f / 3f;
			upButton.transform.position = newPos;
			if (upButton.IsTapped()) {
				scrollingList.MoveByItemCount(-1);
			}
		}
		if (downButton) {
			float screenRightBorder = (ViewManager.instance.uiCamera.orthographicSize) * Screen.width/Screen.height;
			Vector3 newPos = downButton.transform.position;
			newPos.x = -screenRightBorder + downButton.transform.localScale.x * 2f / 3f;
			downButton.transform.position = newPos;
			if (downButton.IsTapped()) {
				scrollingList.MoveByItemCount(1);
			}
		}
		// Arrow keys move one item and page keys move five; the else-if means only one key of each
		// pair acts per frame.
		if (Input.GetKeyDown(KeyCode.UpArrow)) {
			scrollingList.MoveByItemCount(-1);
		} else if (Input.GetKeyDown(KeyCode.DownArrow)) {
			scrollingList.MoveByItemCount(1);
		}
		if (Input.GetKeyDown(KeyCode.PageUp)) {
			scrollingList.MoveByItemCount(-5);
		} else if (Input.GetKeyDown(KeyCode.PageDown)) {
			scrollingList.MoveByItemCount(5);
		}
	}
}
