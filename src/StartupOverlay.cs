/*
 * At startup, shows the game version and adjusts the notes text by platform. WebGL and the editor
 * get a warning block placed ahead of the existing notes. The web player gets backup advice
 * appended after them.
 */
using UnityEngine;

public class StartupOverlay : MonoBehaviour
{
	public TextMesh				version;
	public TextMesh				notes;
	//----------------------------------------------------------
	// Use this for initialization
	void Start()
	{
		version.text = "Version: " + CapGameManager.instance.gameVersion;

		if (Application.platform == RuntimePlatform.WebGLPlayer
		||	Application.isEditor)
		{
			// The authored notes are saved here because the next line overwrites notes.text; they
			// are added back below the warning block.
			string	orig	=	notes.text;

			notes.text	=	"------------------------> WARNING <-----------------------\n";
			notes.text	+=	"The Chrome WebGL version of this game is in early ALPHA testing.  It has significant issues!\n";
			notes.text	+=	"You CANNOT export or import saved game data, and will likely lose all progress!\n";
			notes.text	+=	"Please use Firefox or Internet Explorer for the best game experience!\n";
			notes.text	+=	"------------------------> WARNING <-----------------------\n";

			notes.text	+=	"\n\n" + orig;
		}
		else	if (Application.isWebPlayer
				||	Application.isEditor)
		{
			// The editor already matched the WebGL branch above, so this advice is only appended
			// in the web player.
			notes.text	+=	"\n";
			notes.text	+=	"\nAs always, we recommend clicking SETTINGS and then EXPORT every hour or so, copying and";
			notes.text	+=	"\npasting the export to a safe place.  You can reload the window, copy back the export data, and";
			notes.text	+=	"\nhit IMPORT if your browser cache is cleared.";
		}
	}
}
