/*
 * Counts frames over wall-clock windows of just over one second and publishes the count as a
 * static fps value. It also draws that value as a label with a drop shadow, and F1 toggles the
 * label.
 */
using UnityEngine;

public class FpsCounter : MonoBehaviour {
	#region Public members
	public bool show = true;
	public bool topLeft = true;
	#endregion
	
	#region Static members
	/// <summary>
	/// This is static, so every instance writes the same value, and any code can read it.
	/// </summary>
	public static float fps { get; private set; }
	#endregion

	#region Private members		
	int frame;
	double frameStartTime;
	#endregion
	
	#region Monobehavior functions
	// Initialization
	void Start ()
	{	
		// fps reads 30 until the first window completes.
		fps = 30;
		frameStartTime=Time.realtimeSinceStartup;
	}

	void Update ()
	{		
		frame++;
		
		// The window runs on real time, so the time scale has no effect. The raw frame count is
		// stored without dividing by the elapsed time.
		if((Time.realtimeSinceStartup-frameStartTime)>1)
		{
			fps = frame;
			frame = 0;
			frameStartTime=Time.realtimeSinceStartup;
		}
				
		if(Input.GetKeyDown(KeyCode.F1))
		{
			if(show)
				show=false;
			else
				show=true;
		}
	}

	void OnGUI()
	{
		if(show)
		{
			GUI.skin.label.fontSize=24;
			// The default label starts at the horizontal center, 40 px above the bottom.
			Rect rect=new Rect(Screen.width/2,Screen.height-40,Screen.width,Screen.height);
		
			if(topLeft)
				rect=new Rect(2,2,Screen.width,Screen.height);
				
			// The "000" format pads to three digits, so 7 shows as "007".
			string fspText="FPS : "+FpsCounter.fps.ToString("000");
			
			GUI.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
			
			GUI.Label(rect,fspText);
			// The white text sits 2 px up and left of the black copy, e.g. at (0,0) for the
			// top-left rect at (2,2).
			rect.position-=new Vector2(2.0f,2.0f);
			
			GUI.color = new Color(1.0f,1.0f,1.0f,1.0f);
			GUI.Label(rect, fspText);
		}
	}
	#endregion
}
