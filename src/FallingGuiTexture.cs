/*
 * Drops a GUITexture under constant gravity until its centre lands on a GUITexture tagged Attach.
 * It then pins there and takes the Attach tag itself, so later textures can land on it.
 */
using UnityEngine;

public class FallingGuiTexture : MonoBehaviour {
	public float velocity;
	private const float gravity = -0.98f;
	
	public static bool Intersect(Rect a, Rect b) {
        // The comparisons are strict, so rectangles that only share an edge do not intersect.
        bool c1 = a.x < (b.xMax);
        bool c2 = a.xMax > b.x;
        bool c3 = a.y < b.yMax;
        bool c4 = a.yMax > b.y;
        return c1 && c2 && c3 && c4;
	}
	
	bool IntersectsAttachArea () {
		GameObject[] allAttachAreas = GameObject.FindGameObjectsWithTag("Attach");
		for (int i = 0; i < allAttachAreas.Length; i++) {
			if (allAttachAreas[i].GetComponent<GUITexture>().HitTest (GetComponent<GUITexture>().GetScreenRect().center)) {
				return true;
			}
		}
		
		return false;
	}

	void Update () {
		if (IntersectsAttachArea ()) {
			Button2D button = gameObject.GetComponent<Button2D>();
			button.isDragable = false;
			gameObject.tag = "Attach";
			
			FallingGuiTexture fgt = gameObject.GetComponent<FallingGuiTexture>();
			fgt.enabled = false;
			velocity = 0;
		} else {
			// Velocity drops by 0.98 per second, reaching -0.98 after one second of falling.
			velocity += gravity * Time.deltaTime;
			Vector3 v = transform.position;
			v.y += velocity * Time.deltaTime;
			transform.position = v;
		}
	}
}
