/*
 * Makes sure a list of prefabs exists in the scene. It loads them all at Awake, at Start or on the
 * second Update, or one per LoadNextObject call. Each entry reuses an object found by name in the
 * scene or in the static list of kept objects; otherwise it instantiates the prefab or loads it
 * from Resources. The instance is then parented, kept across scenes, activated and positioned as
 * the entry asks. The static list survives scene changes, so later loaders can find inactive
 * persistent objects.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScenePrefab
{
    public GameObject prefab;
    public Transform targetTransform;
    public GameObject instance;
    public Transform parent;
    /// <summary>
    /// Used as the lookup name when prefab is empty, and appended to resourcePath for
    /// Resources.Load, as in "Props/" plus "Crate".
    /// </summary>
    public string resourceName = string.Empty;
    public string resourcePath = string.Empty;
	public bool persistAcrossScenes = true;
	public bool isActiveOnSceneStart = true;
}

public class SceneLoader : MonoBehaviour
{
    public ScenePrefab[] prefabList;
    public LoadType loadType = LoadType.Start;
    private int frameCount = 0;

    public static List<GameObject> permanentObjectList { get; private set; }
    public int loadIndex { get; private set; }

    public enum LoadType
    {
        Awake,
        Start,
        Update,
        OnDemand
    };

    // Initialization
    void Awake()
    {
        loadIndex = 0;
        if (loadType == LoadType.Awake)
        {
            LoadAllObjects();
        }
    }

    // Initialization
    void Start()
    {
        loadIndex = 0;
        if (loadType == LoadType.Start)
        {
            LoadAllObjects();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // frameCount is still 0 on the first Update, so loading happens on the second.
        if (loadType == LoadType.Update && frameCount == 1)
        {
            LoadAllObjects();
        }
        frameCount++;
    }

    /// <summary>
    /// Name of the entry that LoadNextObject will handle next, used for progress text; empty once
    /// all entries are loaded.
    /// </summary>
    public string nextLoadObjectName
    {
        get
        {
            if (loadIndex < prefabList.Length)
            {
                return prefabList[loadIndex].prefab ? prefabList[loadIndex].prefab.name : prefabList[loadIndex].resourceName;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Once every entry is done, this returns false without doing any work, which ends a caller's
    /// load loop.
    /// </summary>
    public bool LoadNextObject()
    {
        if (loadIndex >= prefabList.Length)
        {
            return false;
        }

        InitializePrefab(prefabList[loadIndex]);
        loadIndex++;
        return true;
    }

    public void LoadAllObjects()
    {
        foreach (var scenePrefab in prefabList)
        {
            InitializePrefab(scenePrefab);
        }
    }
    
    void InitializePrefab(ScenePrefab scenePrefab)
    {
        if (permanentObjectList == null)
        {
            permanentObjectList = new List<GameObject>();
        }

        var targetObjectName = scenePrefab.resourceName;
        if (scenePrefab.prefab)
        {
            targetObjectName = scenePrefab.prefab.name;
        }

        // look for matching object in scene
        var foundObject = GameObject.Find(targetObjectName);
        if (foundObject && scenePrefab.instance && foundObject != scenePrefab.instance)
        {
            Debug.LogError("SceneLoader - InitializePrefab found DUPLICATE instances: " + foundObject.name + " " + foundObject.GetInstanceID() + " | " +
                scenePrefab.instance.name + " " + scenePrefab.instance.GetInstanceID());
        }

        // GameObject.Find sees only active objects, so inactive kept objects are looked up in the
        // list instead.
        if (foundObject)
        {
            scenePrefab.instance = foundObject;
            Debug.Log("SceneLoader: found existing active object '" + foundObject.name + "'");
        }
        else
        {
            // look for matching object in permanent object list
            foreach (var obj in permanentObjectList)
            {
                // There is no break, so with several matches the last one wins.
                if (obj.name == targetObjectName)
                {
                    scenePrefab.instance = obj;
                    Debug.Log("SceneLoader: found existing inactive object '" + obj.name + "'");
                }
            }
        }

        if (!scenePrefab.instance)
        {
            if (!scenePrefab.prefab)
            {
                scenePrefab.prefab = Resources.Load(scenePrefab.resourcePath + scenePrefab.resourceName) as GameObject;
            }

            if (scenePrefab.prefab)
            {
                scenePrefab.instance = Instantiate(scenePrefab.prefab) as GameObject;
            }
            else
            {
                Debug.LogError("SceneLoader: Unable to load '" + scenePrefab.resourcePath + scenePrefab.resourceName +"'");
                return;
            }
    
            if (!scenePrefab.instance)
            {
                Debug.LogError("Scene Loader could nopt instantiate " + scenePrefab);
            }

            // Strips the suffix that Instantiate adds, so the name matches the lookup name on
            // later runs.
            scenePrefab.instance.name = scenePrefab.instance.name.Replace("(Clone)", string.Empty);
        }

        if (scenePrefab.parent)
        {
            scenePrefab.instance.transform.parent = scenePrefab.parent;
        }

		if (scenePrefab.persistAcrossScenes)
		{
        	// Persistence is applied to the root, so a parented instance keeps its whole
        	// hierarchy.
        	DontDestroyOnLoad(scenePrefab.instance.transform.root.gameObject);
			
			// The Contains check avoids duplicate entries when the same object is found again in a
			// later scene.
			if (!permanentObjectList.Contains(scenePrefab.instance))
			{
				permanentObjectList.Add(scenePrefab.instance);
			}
		}

		scenePrefab.instance.SetActive(scenePrefab.isActiveOnSceneStart);

        // Copies world position and rotation but only localScale, so a parent's scale still
        // applies.
        if (scenePrefab.targetTransform)
        {
            scenePrefab.instance.transform.position = scenePrefab.targetTransform.position;
            scenePrefab.instance.transform.localScale = scenePrefab.targetTransform.localScale;
            scenePrefab.instance.transform.rotation = scenePrefab.targetTransform.rotation;
        }
    }

}
