/*
 * Drags this object with one finger or the held left mouse button, read once per physics step.
 * Pointer movement becomes a fraction of screen width, which is negated, scaled by slideRate and
 * clamped to min and max. Horizontal motion drives world x and vertical motion drives world z. A
 * position of -1 means no earlier sample exists, so the first sample of a drag only records where
 * it started.
 */
using UnityEngine;

public class TouchSlide : MonoBehaviour {
	public enum SlideXMapping {x, y, z}

	public SlideXMapping slideXMapping;
	public enum SlideYMapping {x, y, z}
	public SlideYMapping slideYMapping = SlideYMapping.z;

	public bool showDebug = false;

	/// <summary>
	/// Set back to -1 whenever neither a single touch nor the mouse button is active.
	/// </summary>
	Vector3 lastMousePosition = new Vector3(-1, -1, -1);
	Vector3 lastTouchPosition = new Vector3(-1, -1, -1);
	public Vector3 min = new Vector3(-10, -10, -100);
	public Vector3 max = new Vector3(10, 10, 100);
	public float slideRate = 60;

	float		xAccumulator = 0;

	Vector3		lastDeltaPosition = Vector3.zero;
	Vector3		maxDelta = Vector3.zero;

	void FixedUpdate () 
	{
		if (Input.touchCount == 1)
		{
			Touch touch = Input.GetTouch(0);
			// A touch whose first frame ran no physics step starts from where it began.
			if (touch.phase == TouchPhase.Began || lastTouchPosition.x == -1)
				lastTouchPosition = touch.position - touch.deltaPosition;
			else if (touch.phase == TouchPhase.Moved)
			{
				Vector3 currentTouch = touch.position;
				Vector3 deltaPosition = (currentTouch - lastTouchPosition);
				xAccumulator += deltaPosition.x;
				lastTouchPosition = touch.position;
				// Example: on a 1000 px wide screen, a 100 px drag to the right gives -0.1, which
				// moves x by -6 units at slideRate 60.
				UpdatePosition(-1 * deltaPosition / Screen.width);
			}
		}
		else if (Input.GetMouseButton(0))
		{
			// The first frame of a press only records the position.
			if (lastMousePosition.x != -1)
			{
				UpdatePosition(-1 * (Input.mousePosition - lastMousePosition) / Screen.width);
				xAccumulator += (Input.mousePosition - lastMousePosition).x;
			}
			lastMousePosition = Input.mousePosition;
		}
		else
			lastMousePosition = lastTouchPosition = new Vector3(-1, -1, -1);
	}

	void UpdatePosition(Vector3 deltaPosition)
	{
		if (deltaPosition.magnitude == 0)
			return;

		// Kept as a percentage of screen width for the debug display.
		lastDeltaPosition = deltaPosition * 100;

		if (GetComponent<MoveTo>())
			GetComponent<MoveTo>().enabled = false;
		Vector3 newPosition = transform.position;

		// Only the x and z choices are acted on; other mapping values leave that axis unchanged.
		if (slideXMapping == SlideXMapping.x)
		{
			newPosition.x += deltaPosition.x * slideRate;
			newPosition.x = Mathf.Clamp(newPosition.x, min.x, max.x);
		}

		if (slideYMapping == SlideYMapping.z)
		{
			newPosition.z += deltaPosition.y * slideRate;
			newPosition.z = Mathf.Clamp(newPosition.z, min.z, max.z);
		}

		transform.position = newPosition;
	}

	void OnGUI()
	{
		if (showDebug)
		{
			if (lastDeltaPosition.magnitude > maxDelta.magnitude)
				maxDelta = lastDeltaPosition;

			string s = "Last delta %: " + lastDeltaPosition;
			s += "\nMax delta %: " + maxDelta;
			s += "\nScreen width: " + Screen.width + " - xAccumulator: " + xAccumulator;
			s += "\nxAccum %: " + ((xAccumulator/Screen.width) * 100);
			GUI.contentColor = Color.black;
			GUI.Label(new Rect(2, 2, 500, 500), s);
			// The text is drawn twice, black offset by two pixels under white, which gives it a
			// shadow.
			GUI.contentColor = Color.white;
			GUI.Label(new Rect(0, 0, 500, 500), s);
		}
	}
}
