/*
 * Holds the free-version settings on a prefab kept in Resources. Load instantiates a copy and
 * returns its component. If the prefab is missing, it returns a new GameObject with default values
 * instead. Each call adds an object to the scene, and the caller is expected to destroy it.
 */
using UnityEngine;

public class FreeVsPaidStorageAsset : MonoBehaviour {
	private const string resourceName = "FreeVsPaidSettings";
	private const string assetPath = "Assets/Resources/FreeVsPaidSettings.prefab";
	private const string manifestPath = "Assets/Plugins/Android/";
	
	/// <summary>
	/// These defaults apply to the fallback object, so a missing prefab means the paid version.
	/// </summary>
	public bool isFreeVersion = false;
	public string	freeAppendString = "Free";
	
	public static FreeVsPaidStorageAsset Load() {
		
		FreeVsPaidStorageAsset settings = null;
		
		GameObject loaded = Resources.Load(resourceName) as GameObject;
		if (loaded != null) {
			GameObject settingsInstance = GameObject.Instantiate(loaded) as GameObject;
			settings = settingsInstance.GetComponent<FreeVsPaidStorageAsset>();						
		}
		
		// This fallback also runs when the prefab loads but has no FreeVsPaidStorageAsset
		// component.
		if (settings == null) {
			Debug.Log("Free Vs Paid storage not found.  Creating new...");
			GameObject newSettings = new GameObject("FreeVsPaidStorageAsset");
			settings = newSettings.AddComponent<FreeVsPaidStorageAsset>();						
		}		
		
		return settings;	
	}
	
	public static void Save(FreeVsPaidStorageAsset settings) {
		// No saving.
	}		
}
