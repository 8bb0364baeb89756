using UnityEngine;

public class TiltToggleButton : MonoBehaviour {
	
	public Texture onTexture;
	public Texture offTexture;
	
	/// <summary>
	/// These are static, so the tilt setting lasts across scene loads and is set to on only once.
	/// </summary>
	public static bool isInitialized = false; 
	public static bool isTiltEnabled { get; private set; }
	
	void Start ()
	{
		if (!SystemInfo.supportsAccelerometer)
		{
			gameObject.SetActive(false); //there is no accelerometer, shut it down!
			return;
		}
		if (isInitialized) {
			return; //don't allow it to be shut off or on each time a new scene loads
		}
		isInitialized = true;
		isTiltEnabled = true;
	}
	
	void Update () 
	{
		if (GetComponent<Button2D>().IsTapped())
		{
			isTiltEnabled = !isTiltEnabled;
			// The texture changes only on a tap; until then it stays as set in the scene.
			if (isTiltEnabled)
				gameObject.GetComponent<GUITexture>().texture = onTexture;
			else
				gameObject.GetComponent<GUITexture>().texture = offTexture;
		}
	}
}
