/*
 * Loads a dialog prefab from Resources and instantiates it. The path comes from the DialogPath
 * preference, or from defaultDialogPath when that is empty. A tap on SkipButton then ends the
 * dialog through its controller.
 */
using UnityEngine;

public class DialogSceneManager : MonoBehaviour {
	
	Button2D skipButton;
	DialogController dialogController;
	
	public string defaultDialogPath = "IntroDialog";
	
	void Start () {
		Camera.main.transparencySortMode = TransparencySortMode.Perspective;	// sort mode for GUI so translucent
		
		Load();
		skipButton = GameObject.Find("SkipButton").GetComponent<Button2D>();
	}
	
	void Load()
	{
		string dialogPath = PlayerPrefs.GetString("DialogPath");
		// GetString returns an empty string for an unset key, so the default path is used until
		// the preference is written.
		if (dialogPath == string.Empty)
		{
			dialogPath = defaultDialogPath;
		}
		GameObject dialogPrefab = Resources.Load(dialogPath) as GameObject;
		if (dialogPrefab == null)
		{
			Debug.LogError("Unable to load dialogPrefab "+dialogPath);
			return;
		}
		GameObject dialog = Instantiate(dialogPrefab) as GameObject;
		
		dialogController = dialog.GetComponent<DialogController>();
	}
	
	void Update () {
		// dialogController is null if loading failed; there is then no dialog to skip.
		if ( dialogController && skipButton && skipButton.IsTapped() )
		{
			dialogController.Skip();
		}
	}
}
