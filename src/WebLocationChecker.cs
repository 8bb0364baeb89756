/*
 * In web player builds outside the editor, Awake checks the page URL against required substrings;
 * OnGUI then freezes time on each GUI pass while no match was found, and shows the status text.
 */
using UnityEngine;

public class WebLocationChecker : MonoBehaviour
{
	public string[] domainMustContain;

	public bool showDebug;

	private string statusMessage = string.Empty;
	private bool authenticated = true;
	
	public string redirectURL;

	void Awake()
	{
		// In the editor and on other platforms authenticated stays true, so the game is never
		// stopped.
		if(Application.isEditor) return;
		if(Application.platform != RuntimePlatform.WebGLPlayer && Application.platform != RuntimePlatform.WindowsWebPlayer && Application.platform != RuntimePlatform.OSXWebPlayer) return;
		statusMessage = "app url: " + Application.absoluteURL.ToLower();
		authenticated = false;

		foreach(string s in domainMustContain)
		{
			// One matching entry is enough; the URL is lowercased but entries are not, so only
			// lowercase entries can match.
			if(Application.absoluteURL.ToLower().Contains(s))
			{
				authenticated = true;
				statusMessage += "\nFound legal domain";
			}
			else
			{
				statusMessage +="\nDomain not found: " + s;
			}
		}

		if(!authenticated)
		{
			statusMessage += "\nNo valid domain found - ILLEGAL COPYING SUSPECTED!";
			statusMessage += "\nStopping game...";
		}
	}
	
	void OnGUI()
	{
		// Holding left Shift and left Control restores time scale and authentication.
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl))
		{
			statusMessage += "\n - - - You are porcupine in hedgehog clothing!";
			Time.timeScale = 1;
			authenticated = true;
		}
		
		if (!authenticated)
		{
			CameraFade.StartAlphaFade(Color.clear, false, 0, -1);
			Time.timeScale = 0;
		}
		
		// Drawn twice, black offset by two pixels then white, giving a shadowed label.
		if (showDebug || (statusMessage.Contains("ILLEGAL")))
		{
			GUI.contentColor = Color.black;
			GUI.Label(new Rect(2, 2, 500, 500), statusMessage);
			GUI.contentColor = Color.white;
			GUI.Label(new Rect(0, 0, 500, 500), statusMessage);
		}
	}
}
