/*
 * Pulses the alpha of whichever colour its GUITexture, GUIText, TextMesh or material exposes,
 * repeating every flashInterval seconds. GetColor and SetColor check these sources in the same
 * order, and the alpha read at Start is the peak of a soft fade.
 */
using UnityEngine;

public class Flash : MonoBehaviour {
	public float flashInterval = 2.0f;
	public bool softFade = true;
	public bool flashWhilePaused = false;
	private float startingAlpha;

	// Use this for initialization
	void Start () {
		startingAlpha = GetColor().a;
	}
	
	public void Reset() {
		Color c = GetColor ();
		c.a = startingAlpha;
		SetColor (c);
	}
	
	// Update is called once per frame
	void Update () {
		// A hidden renderer pauses the pulse and keeps the last alpha.
		if (GetComponent<Renderer>() && !GetComponent<Renderer>().enabled) {
			return;
		}
		
		float currentTime = Time.time % flashInterval;
		if (flashWhilePaused) {
			// realtimeSinceStartup ignores Time.timeScale, so the flash keeps running when
			// timeScale is zero.
			currentTime = Time.realtimeSinceStartup % flashInterval;
		}
		
		Color c = GetColor();
		
		// A soft fade is a triangle wave. With interval 2 and a starting alpha of 1, alpha is 0.5
		// at both 0.5 s and 1.5 s and peaks at 1 at 1 s. A hard flash shows alpha 1 for the first
		// half and 0 for the second.
		if (currentTime > flashInterval / 2.0f) {
			if (softFade) {
				c.a = (flashInterval - currentTime) / flashInterval * 2.0f * startingAlpha;
			} else {
				c.a = 0.0f;
			}
		} else {
			if (softFade) {
				c.a = (currentTime / flashInterval) * 2.0f * startingAlpha;
			} else {
				c.a = 1.0f;
			}
		}
		
		SetColor(c);
	}
	
	Color GetColor() {
		TextMesh tm = GetComponent<TextMesh>();
		if (GetComponent<GUITexture>()) {
			return GetComponent<GUITexture>().color;
		} else if (GetComponent<GUIText>()){
			return GetComponent<GUIText>().color;
		} else if (tm) {
			return tm.GetComponent<Renderer>().material.color;
		} else if (GetComponent<Renderer>().material.HasProperty("_TintColor")) {
			return GetComponent<Renderer>().material.GetColor("_TintColor");
		} else if (GetComponent<Renderer>().material.HasProperty("_Color")) {
			return GetComponent<Renderer>().material.color;
		}
		
		Debug.LogError("Flash - no color interface found on GetColor for " + name);
		return Color.white;
	}
	
	void SetColor(Color color) {
		TextMesh tm = GetComponent<TextMesh>();
		if (GetComponent<GUITexture>()) {
			GetComponent<GUITexture>().color = color;
		} else if (GetComponent<GUIText>()) {
			GetComponent<GUIText>().color = color;
		} else if (tm) {
			tm.GetComponent<Renderer>().material.color = color;
		} else if (GetComponent<Renderer>().material.HasProperty("_TintColor")) {
			GetComponent<Renderer>().material.SetColor("_TintColor", color);
		} else if (GetComponent<Renderer>().material.HasProperty("_Color")) {
			GetComponent<Renderer>().material.color = color;
		} else {
			Debug.LogError("Flash - no color interface found on SetColor for " + name);
		}
	}
}
