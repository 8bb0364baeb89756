/*
 * Lets the player drag vertically on a ButtonIn3D to change the alpha of targetObject's
 * _TintColor, which stays between 0 and 0.5. On each frame the button is held, the pointer's
 * movement since the previous frame becomes an alpha change.
 */
using UnityEngine;

[RequireComponent(typeof(ButtonIn3D))]
public class FadeOnSlide : MonoBehaviour {
	public GameObject targetObject;
	
	private Vector2 lastPosition;
	
	public void Clear() {
		Color c = targetObject.GetComponent<Renderer>().material.GetColor("_TintColor");
		c.a = 0.0f;
		targetObject.GetComponent<Renderer>().material.SetColor("_TintColor", c);
	}
	
	void Update() {
		ButtonIn3D button = GetComponent<ButtonIn3D>();
		
		if (button.IsHeld(false, false)) {		// not starting this frame
			// -1 means there is no previous sample. It is set on every frame without a hold, so
			// the first held frame only records the position.
			if (lastPosition.x == -1.0f) {
				//just skip this frame to compute delta for next frame
			} else {
				//using slidepad
				Vector2 currentPosition = Vector2.zero;
				
				if (Input.mousePresent) {
					currentPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
					currentPosition -= lastPosition;
				}
				
				if (Input.touchCount > 0) {
					// A touch overrides the mouse; with neither, the delta stays zero.
					currentPosition = Input.touches[0].position - lastPosition;
				}
				
				// The drag is measured in half screen heights and subtracted. On a 1000-pixel
				// screen, a 100-pixel drag upward gives 0.2, taking alpha from 0.4 to 0.2.
				float deltaLightPercentage = currentPosition.y / (Screen.height / 2);
				Color currentTint = targetObject.GetComponent<Renderer>().material.GetColor("_TintColor");
				float newTintPercentage = currentTint.a - deltaLightPercentage;
				
				SetDimmingValue (newTintPercentage);
			}
			
			if (Input.mousePresent) {
				lastPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			}
			
			if (Input.touchCount > 0) {
				lastPosition = Input.touches[0].position;
			}
			
		} else {
			lastPosition = new Vector2(-1.0f, -1.0f);
		}
	}
	
	public void SetDimmingValue(float dimmingValue) {
		Color c = targetObject.GetComponent<Renderer>().material.GetColor("_TintColor");
		c.a = Mathf.Clamp (dimmingValue, 0.0f, 0.5f);
		targetObject.GetComponent<Renderer>().material.SetColor("_TintColor", c);
	}
	
	public float GetDimmingValue() {
		Color c = targetObject.GetComponent<Renderer>().material.GetColor("_TintColor");
		return c.a;
	}
}
