/*
 * Flips isOn when its ButtonIn3D is tapped and shows onTexture or offTexture on the renderer's
 * material to match.
 */
using UnityEngine;

[RequireComponent (typeof(ButtonIn3D))]
public class ToggleButton : MonoBehaviour {

	public Texture onTexture;
	public Texture offTexture;
	public bool isOn = true;

	// Use this for initialization
	void Start () {
		UpdateTexture();
	}
	
	// Update is called once per frame
	void Update () {
		// The texture is applied before the tap is read, so a toggle shows up on the next frame.
		UpdateTexture();
		
		if (GetComponent<ButtonIn3D>().IsTapped(false))
			isOn = !isOn;
	}

	private void UpdateTexture()
	{
		if (isOn)
		{
			// Assigns only when the texture differs, so an unchanged state writes nothing.
			if (GetComponent<Renderer>().material.mainTexture != onTexture)
				GetComponent<Renderer>().material.mainTexture = onTexture;
		}
		else if (GetComponent<Renderer>().material.mainTexture != offTexture)
			GetComponent<Renderer>().material.mainTexture = offTexture;
	}
}
