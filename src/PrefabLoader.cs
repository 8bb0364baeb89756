/*
 * Instantiates a prefab on Awake and on each Reload, then destroys the previous instance. The
 * prefab is either a random one from a Resources folder or the one chosen through PrefabSelection,
 * which falls back to a default. Reload can carry the old instance's position and rotation over to
 * the new one.
 */
using UnityEngine;

public class PrefabLoader : MonoBehaviour
{
	public string resourcesPath;
	public string defaultPrefabName;
	public bool randomize;

	public GameObject prefabInstance { get; private set; }

	protected virtual void Awake()
	{
		Reload();
	}

	public virtual void Reload(bool transferPosition = false, bool transferEulers = false)
	{
		GameObject o;

	    if (randomize)
	    {
        	var objects = Resources.LoadAll<GameObject>(resourcesPath);
            // An empty folder gives no object, which the null check below reports.
            o = objects.Length > 0 ? objects[Random.Range(0, objects.Length)] : null;

            if (!o)
            {
	            Debug.LogError("PrefabLoader: load random object failed");
    	        return;
			}

		}
		else
		{
			o = PrefabSelection.Load(resourcesPath, defaultPrefabName);
	
			if (!o)
			{
				Debug.LogError("PrefabLoader: could not load " + resourcesPath + ":" + defaultPrefabName);
				return;
			}
		}

		GameObject newPrefabInstance = Instantiate(o) as GameObject;

		if (!newPrefabInstance)
		{
			Debug.LogError ("PrefabLoader: could not instantiate " + resourcesPath + ":" + defaultPrefabName);
			return;
		}

		// On the first load there is no old instance, so the transfer flags have no effect.
		if (prefabInstance)
		{
			if (transferPosition)
			{
				newPrefabInstance.transform.position = prefabInstance.transform.position;
			}

			if (transferEulers)
			{
				newPrefabInstance.transform.eulerAngles = prefabInstance.transform.eulerAngles;
			}

			Destroy(prefabInstance);
		}

		prefabInstance = newPrefabInstance;
	}
}
