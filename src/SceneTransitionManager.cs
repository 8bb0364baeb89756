/*
 * Fades between scenes through one persistent instance. The first manager to initialize becomes
 * the static instance and survives scene loads; later copies hand over their fade settings and
 * destroy themselves. StartFadeToNextScreen fades out, then a coroutine shows a loading overlay
 * and loads the scene. In the free version every transitionsPerAd-th transition goes to AdScene,
 * with the real target saved in PlayerPrefs. After each load, Update fades back in unless the
 * scene name contains "load".
 */
using UnityEngine;
using System.Collections;

public class SceneTransitionManager : MonoBehaviour
{
    public const string postAdSceneKey = "PostAdScene";

    public float fadeInTime = 1f;
    public float fadeOutTime = 1f;
    
    public Color fadeInColor = Color.black;
    public Color fadeOutColor = Color.black;

    public static int transitionsPerAd = 4;
    
    public GameObject loadingOverlayPrefab;
    public GameObject loadingOverlayObject;
    
	private bool isSceneLoading;
	
	private static SceneTransitionManager instance;
    private static bool hasInitialized;
  
  private bool needsFadeIn;
    private bool hasUpdated;
    private static int transitionsCount;

    // Use this for initialization
    private void Start()
    {
        // A later copy passes its fade settings to the live instance, so each scene can set its
        // own fades while only one manager remains.
        if (instance != null && instance != this)
        {
            instance.fadeInTime = fadeInTime;
            instance.fadeInColor = fadeInColor;
            instance.fadeOutTime = fadeOutTime;
            instance.fadeOutColor = fadeOutColor;
            Destroy(gameObject);
        }
        else
        {
            Init();
        }
    }

    public void Init()
    {
        // hasInitialized is static, so only the first caller becomes the instance; this includes
        // one created by StartFadeToNextScreen.
        if (hasInitialized)
        {
            return;
        }

        instance = this;
        hasInitialized = true;
       
        DontDestroyOnLoad(instance.gameObject);

        if (loadingOverlayPrefab && instance.loadingOverlayObject == null)
        {
            instance.loadingOverlayObject = Instantiate(instance.loadingOverlayPrefab) as GameObject;
            DontDestroyOnLoad(instance.loadingOverlayObject.gameObject);
            instance.loadingOverlayObject.SetActive(false);
        }
    }

    private void OnLevelWasLoaded(int level)
    {
        Init();

        needsFadeIn = true;
        
        if (loadingOverlayObject)
        {
            loadingOverlayObject.SetActive(false);
        }
        
        isSceneLoading = false;
    }

    // Update is called once per frame
    private void Update()
    {
        // Both branches fade in once per load, only when the scene name contains no "load" in any
        // letter case; hasUpdated only marks the first fade.
        if (!hasUpdated && needsFadeIn && !Application.loadedLevelName.ToLower().Contains("load"))
        {
            hasUpdated = true;
            CameraFade.StartAlphaFade(fadeInColor, true, fadeInTime);
            needsFadeIn = false;
        } 
        else if (needsFadeIn && !Application.loadedLevelName.ToLower().Contains("load"))
        {
            needsFadeIn = false;
            CameraFade.StartAlphaFade(fadeInColor, true, fadeInTime);
        }
    }

    private IEnumerator LoadNextLevel(string sceneName)
    {
        if (loadingOverlayObject)
        {
             loadingOverlayObject.SetActive(true);
            // insert delay because Unity freezes when enabling a gameobject and changing levels immediately
            yield return new WaitForSeconds(0.1f);    
            CameraFade.StartAlphaFade(Color.clear, true, 0);
        }

        LoadWithIndicator.Load(sceneName);
    }

    public static void StartFadeToNextScreen(string sceneName, bool forceSkipAdScene = false)
    {
        if (instance == null)
        {
            Debug.Log("SceneTransitionManager not found.   Creating default instance.");
            var go = new GameObject();
            go.AddComponent<SceneTransitionManager>();
            var component = go.GetComponent<SceneTransitionManager>();
            component.Init();

        }
        
	    // isSceneLoading blocks further requests until OnLevelWasLoaded clears it, so repeated
	    // calls during a fade start no second load.
	    if (!instance.isSceneLoading)
	    {
		    instance.isSceneLoading = true;

        transitionsCount++;
        // The count rises on each accepted transition. With 4 per ad, the 4th, 8th and later
        // multiples go to AdScene unless forceSkipAdScene is set.
        if (!forceSkipAdScene && FreeVsPaidManager.isFreeVersion && (transitionsCount % transitionsPerAd) == 0)
        {
            PlayerPrefs.SetString(postAdSceneKey, sceneName);
            CameraFade.StartAlphaFade(instance.fadeOutColor, false, instance.fadeOutTime, 0f,
                () => instance.StartCoroutine(instance.LoadNextLevel("AdScene")));
        }
        else
        {
            CameraFade.StartAlphaFade (instance.fadeOutColor, false, instance.fadeOutTime, 0f,
                () => instance.StartCoroutine(instance.LoadNextLevel(sceneName)));
        }
	    }
	}
}
