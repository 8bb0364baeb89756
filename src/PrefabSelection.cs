/*
 * Keeps the chosen prefab name in PlayerPrefs, using the resource path as the key. Load reads path
 * plus that name from Resources and falls back to path plus the default name.
 */
using UnityEngine;

public class PrefabSelection : MonoBehaviour
{	
	public static string GetSelectedPrefabName(string path, string defaultName)
	{
		string resourceName = PlayerPrefs.GetString(path);
		
		if (resourceName == string.Empty)
		{
			return defaultName;
		}
		else
		{
			return resourceName;
		}
	}

	public static GameObject Load(string path, string defaultName)
	{
		string resourceName = PlayerPrefs.GetString(path);

		// Path and name are joined directly, so the path needs its own trailing separator, as in
		// "Cars/" plus "Red".
		GameObject o = Resources.Load(path + resourceName) as GameObject;
		
		if (o == null)
		{
			Debug.Log(
				"PrefabSelection: Load() resource not found '" + path +
				resourceName + "'.  Loading default...");

			o = Resources.Load(path + defaultName) as GameObject;

			if (o == null)
			{
				Debug.LogError(
					"PrefabSelection: Load() unable to load default resource '" + path +
					defaultName + "'");
			}
		}
		
		return o;
	}

	public static void Save(string path, string name)
	{
		PlayerPrefs.SetString(path, name);
	}
}
