/*
 * Fades an object, and all its descendants when fadeChildren is set, from StartColor to EndColor.
 * The fade starts StartTime seconds and ends EndTime seconds after it begins timing. Enabling the
 * component restarts the fade through OnEnable and Reset; finishing disables it and can destroy
 * the object. With fadeShader set, renderers switch to that shader during the fade, and reapplying
 * StartColor restores the shader each had before.
 */
using UnityEngine;

public class Fade : MonoBehaviour {
	
	public float StartTime;
	public float EndTime;
	public Color StartColor;
	public Color EndColor;
	
	public bool destroyOnFadeComplete;

	public bool fadeChildren = true;
	
	public Shader fadeShader;
	private Shader originalShader;
	private System.Collections.Generic.Dictionary<Renderer, Shader> originalShaders = new System.Collections.Generic.Dictionary<Renderer, Shader>();
	
	private float TimeAtStartup = -1.0f;

	// Use this for initialization
	void Awake () {
		Reset();
	}
	
	void OnEnable() {
		Reset ();
	}

	void SetColorRecursive(Transform target, Color targetColor) {
		if (fadeShader && target.GetComponent<Renderer>()) {
			// Each renderer's own shader comes back only when the start colour is reapplied; any
			// other colour uses fadeShader.
			if (targetColor == StartColor) {
				if (originalShaders.ContainsKey(target.GetComponent<Renderer>())) {
					target.GetComponent<Renderer>().material.shader = originalShaders[target.GetComponent<Renderer>()];
				}
			} else {
				if (!originalShaders.ContainsKey(target.GetComponent<Renderer>())) {
					originalShaders[target.GetComponent<Renderer>()] = target.GetComponent<Renderer>().material.shader;
				}
		 		target.GetComponent<Renderer>().material.shader = fadeShader;
			}
		}

		// Only the first matching source is coloured: GUITexture, then GUIText, then TextMesh,
		// then a material's _TextColor, _TintColor or _Color.
		TextMesh tm = target.GetComponent<TextMesh>();
		if (target.GetComponent<GUITexture>()) {
			target.GetComponent<GUITexture>().color = targetColor;
		} else if (target.GetComponent<GUIText>()) {
			target.GetComponent<GUIText>().material.color = targetColor;
		} else if (tm) {
			if (target.GetComponent<Renderer>().material.HasProperty("_Color")) {
				target.GetComponent<Renderer>().material.SetColor("_Color", targetColor);
			}
			tm.color = targetColor;
		} else if (target.GetComponent<Renderer>() && target.GetComponent<Renderer>().material) {
			if (target.GetComponent<Renderer>().material.HasProperty("_TextColor")) {
				target.GetComponent<Renderer>().material.SetColor("_TextColor", targetColor);
			} else if (target.GetComponent<Renderer>().material.HasProperty("_TintColor")) {
				target.GetComponent<Renderer>().material.SetColor("_TintColor", targetColor);
			} else if (target.GetComponent<Renderer>().material.HasProperty("_Color")) {
				target.GetComponent<Renderer>().material.color = targetColor;
			}
		}
		
		for (int i = 0; fadeChildren && i < target.childCount; i++) {
			SetColorRecursive(target.GetChild(i), targetColor);
		}
	}

	public void ResetAndStart() {
		Reset ();
		this.enabled = true;
	}
	
	public void Reset() {
		if (fadeShader && GetComponent<Renderer>()) {
			if (originalShader == null) {
				// originalShader is captured on the first Reset, which Awake runs. Later Resets
				// therefore restore the root renderer's shader from before any fade.
				originalShader = GetComponent<Renderer>().material.shader;
			}
			GetComponent<Renderer>().material.shader = originalShader;
		}
		
		SetColorRecursive(transform, StartColor);
		// -1 means the fade is not timed yet; the next Update records the clock.
		TimeAtStartup = -1.0f;
	}

	
	// Update is called once per frame
	void Update () {
		// A start time of 0 never occurs, because the recorded value is Time.time plus 0.001.
		if (TimeAtStartup == 0.0f) {
			Debug.LogError("Fade: '" + gameObject.name + "' has TimeAtStartup == 0 should never happen!");
		}
		
		if (TimeAtStartup == -1.0f) {
			TimeAtStartup = Time.time+0.001f;
			return;
		}
		
		// Both limits count from the recorded start, so StartColor holds for the first StartTime
		// seconds.
		if (Time.time - TimeAtStartup < StartTime) {
			return;
		}
		
		if (Time.time - TimeAtStartup > EndTime) {
			SetColorRecursive(transform, EndColor);
			
			if (destroyOnFadeComplete) {
				Destroy(gameObject);
			}
			
			enabled = false;
			
			return;
		} 
		
		float timeSinceStart = Time.time - TimeAtStartup - StartTime;
		float totalTimeOfFade = EndTime - StartTime;
		
		if (timeSinceStart > totalTimeOfFade) {
			SetColorRecursive(transform, EndColor);
		} else if (timeSinceStart > 0) {
		
			// For example, StartTime 1 and EndTime 3 give a 2 s fade. Two seconds after the start,
			// timeSinceStart is 1 and ratio is 0.5, so each channel sits halfway between the two
			// colours.
			float ratio =  (timeSinceStart / totalTimeOfFade);
			
			Color targetColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			targetColor.r = StartColor.r * (1 - ratio) + EndColor.r * ratio;
			targetColor.g = StartColor.g * (1 - ratio) + EndColor.g * ratio;
			targetColor.b = StartColor.b * (1 - ratio) + EndColor.b * ratio;
			targetColor.a = StartColor.a * (1 - ratio) + EndColor.a * ratio;
			
			SetColorRecursive(transform, targetColor);
		}
	}
}
