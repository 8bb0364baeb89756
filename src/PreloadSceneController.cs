/*
 * Runs a preload scene. From the second FixedUpdate, one coroutine finds the text meshes and the
 * SceneLoader, asks the loader for one object at a time and finally fades to nextLevelName. Every
 * phase change goes through UpdateLoadPhaseCoroutine, which records the time since the previous
 * phase and yields a few frames so the text can redraw. Meanwhile FixedUpdate writes the phase,
 * the elapsed and last-phase times, and the current item index into the text meshes.
 */
using System.Collections;
using UnityEngine;

public class PreloadSceneController : MonoBehaviour {
    public string nextLevelName = "TitleScene";
    private SceneLoader sceneLoader;
    /// <summary>
    /// Minus one means no start time yet; the first call to GetLoadTimeString sets it to the
    /// current real time.
    /// </summary>
    private float startTime = -1;
    private string loadPhase = "Starting loader";
    private TextMesh loadingText;
    private TextMesh loadingItemText;   // object in list being preloaded
    private TextMesh loadingDetailsText;
    private bool hasLoaded;
    private int frameCount;
    private float lastTimeStamp;
    private float lastDelta;

    private void FixedUpdate()
    {
        if (loadingDetailsText)
        {
            loadingDetailsText.text = loadPhase + "\n" + GetLoadTimeString();
        }

        if (loadingItemText && sceneLoader && sceneLoader.loadIndex < sceneLoader.prefabList.Length)
        {
            loadingItemText.text = "[" + (sceneLoader.loadIndex + 1) + "/" +
                                   sceneLoader.prefabList.Length + "] " + sceneLoader.nextLoadObjectName;
        }

        // Checking that frameCount is above zero delays the start to the second FixedUpdate, and
        // hasLoaded keeps it to a single coroutine.
        if (!hasLoaded && frameCount > 0)
        {
            hasLoaded = true;
            StartCoroutine(LoadCoroutine());
        }
        frameCount++;
    }

    private string GetLoadTimeString()
    {
        if (startTime == -1)
        {
            startTime = totalSeconds;
        }

        // Gives the seconds since startTime and the length of the last phase, both to two
        // decimals, as in "3.25 - 0.40".
        return (totalSeconds - startTime).ToString("N2") + " - " + lastDelta.ToString("N2");
    }

    private float totalSeconds
    {
        // Real time since the start, so it does not wrap at the top of the hour.
        get { return Time.realtimeSinceStartup; }
    }

    private void SetDeltaTime()
    {
        var delta = totalSeconds - lastTimeStamp;
        lastTimeStamp = totalSeconds;
        lastDelta = delta;
    }

    private IEnumerator UpdateLoadPhaseCoroutine(string phaseText)
    {
        SetDeltaTime();
        loadPhase = phaseText;
        Debug.Log("PreloadSceneController - " + loadPhase + " - " + (totalSeconds - startTime).ToString("N2") + " - " +
                  lastDelta.ToString("N2"));
        yield return new WaitForFixedUpdate();
        yield return new WaitForSeconds(.025f);
        yield return new WaitForEndOfFrame();
    }

    private IEnumerator LoadCoroutine()
    {

        yield return new WaitForEndOfFrame();
        // The first call measures from zero and records the current time. The second call
        // therefore leaves lastDelta near zero, not the time since startup, before the first
        // phase.
        SetDeltaTime();
        SetDeltaTime();

        if (loadingDetailsText == null)
        {
            var o = GameObject.Find("LoadingDetailsText");
            if (o)
            {
                loadingDetailsText = o.GetComponent<TextMesh>();
            }
            else
            {
                Debug.LogError("PreloadSceneController: Missing loasing details text!");
            }
        }
        
        yield return StartCoroutine(UpdateLoadPhaseCoroutine("Initializing scene loader"));

        if (sceneLoader == null)
        {
            sceneLoader = FindObjectOfType<SceneLoader>();
        }

        yield return new WaitForSeconds(0.2f);  // wait briefly because Unity sometimes crashes when changing levels too quick

        yield return StartCoroutine(UpdateLoadPhaseCoroutine("Initializing loading item text"));

        if (loadingItemText == null)
        {
            var o = GameObject.Find("LoadingItemText");
            if (o)
            {
                loadingItemText = o.GetComponent<TextMesh>();
            }
            else
            {
                Debug.LogError("PreloadSceneController: Missing loasing details text!");
            }
        }

        var hasMoreObjects = true;
        // Each pass loads one object and yields for a phase update in between, so the item text
        // can advance. The loop ends when LoadNextObject returns false or the loader is gone.
        while (sceneLoader && hasMoreObjects)
        {
            yield return StartCoroutine(UpdateLoadPhaseCoroutine("Preload resource"));

            Handheld.StartActivityIndicator();
            hasMoreObjects = sceneLoader.LoadNextObject();
            Handheld.StopActivityIndicator();
            
        }

        yield return StartCoroutine(UpdateLoadPhaseCoroutine("Complete!"));
        SceneTransitionManager.StartFadeToNextScreen(nextLevelName);
    }
}
