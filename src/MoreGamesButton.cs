/*
 * Opens a store page for more games when the attached Button2D is tapped, choosing one of two URLs
 * from the device model. Start removes the button entirely on device models containing both listed
 * strings.
 */
using UnityEngine;

public class MoreGamesButton : MonoBehaviour 
{
	/// <summary>
	/// Seconds shown in the hint text.
	/// </summary>
	private const int HoldDuration = 3;
	/// <summary>
	/// Static so ShowMoreGames, callable without an instance, uses the result that Start sets.
	/// </summary>
	private static bool isBN = false;

	private Button2D moreGamesButton;
	private bool isHeld = false;
	
	
	void Start()
	{
		// The object is destroyed before the button lookup, so Update and OnGUI never run on these
		// devices.
		if(SystemInfo.deviceModel.Contains("Amazon") && SystemInfo.deviceModel.Contains("AFT"))
		{
			GameObject.Destroy( this.gameObject );
			return;
		}
		
		if( SystemInfo.deviceModel.ToLower().Contains("bn llc")
			|| SystemInfo.deviceModel.Contains("SM-T230NU") 
			|| SystemInfo.deviceModel.Contains("SM-T530NU"))
			isBN = true;
		
		moreGamesButton = GetComponent<Button2D>();
		if(moreGamesButton == null)
		{
			Debug.LogError("ERROR: MoreGameButton game object does not have button component!");
		}
	}

	void OnGUI()
	{
		if(isHeld)
		{
			string display = "Parents Only:\nHold button\nfor " + HoldDuration + " seconds";
			// GUITexture positions are viewport fractions with y up; multiplying by screen size,
			// flipping y for GUI's downward y and adding the pixel inset gives label coordinates,
			// so y 0.8 on a 1000-pixel screen lands 200 pixels from the top.
			float x = moreGamesButton.GetComponent<GUITexture>().transform.position.x * Screen.width + moreGamesButton.GetComponent<GUITexture>().pixelInset.x;
			float y = (1 - moreGamesButton.GetComponent<GUITexture>().transform.position.y) * Screen.height + moreGamesButton.GetComponent<GUITexture>().pixelInset.y;

			GUI.skin.label.fontSize = 24;
			
			GUI.color = Color.black;
			GUI.Label(new Rect(x+2,y+2,Screen.width, Screen.height),display);
			
			GUI.color = Color.white;
			GUI.Label(new Rect(x,y,Screen.width, Screen.height), display);
		}
	}

	void Update()
	{
		if(moreGamesButton != null && moreGamesButton.IsTapped())
		{
			ShowMoreGames();
		}
	}
	
	public static void ShowMoreGames()
	{
		if( isBN )
			Application.OpenURL("http://www.barnesandnoble.com/c/example-games-studio");
		else
			Application.OpenURL("http://www.amazon.com/s/ref=bl_sr_mobile-apps?_encoding=UTF8&field-brandtextbin=Example%20Games%20Studio&node=2350149011"); 
	}
}
