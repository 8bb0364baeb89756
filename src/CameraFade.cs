using UnityEngine;
using System.Collections;

/// <summary>
/// Full-screen colour overlay drawn in OnGUI from a 1x1 texture, kept as a single lazily created
/// instance shared by all static calls.
/// </summary>
public class CameraFade : MonoBehaviour
{							// MonoBehaviour required to UseStartCoroutine

    public Texture2D fadeTexture;
    public Color currentScreenOverlayColor = new Color(0, 0, 0, 0);	// default starting color: black and fully transparent
    public Color targetScreenOverlayColor = new Color(0, 0, 0, 0);	// default target color: black and fully transparent
    /// <summary>
    /// Change per second: (target - start) / duration. Black from alpha 0 to 1 over 2 s gives alpha
    /// +0.5 per second.
    /// </summary>
    public Color deltaColor = new Color(0, 0, 0, 0);			// the delta-color is basically the "speed / second" at which the current color should change
    public int fadeGUIDepth = -1000;				// make sure this texture is drawn on top of everything
    public GUIStyle backgroundStyle = new GUIStyle();    		// Style for background tiling
    public float fadeDelay;
    public System.Action onFadeFinish;
    int lastFadeFrame = -1;	// OnGUI runs for several GUI events a frame; the fade steps once a frame

    static bool hasFinishedFade;
    static bool isClearing;

    private static CameraFade mInstance = null;       // the one instance

    private static CameraFade instance
    {
        get
        {
            if (mInstance == null)
            {
                // search for an existing instance (i.e. when loading new level)
                mInstance = FindObjectOfType(typeof(CameraFade)) as CameraFade;

                // if no instance, create one
                if (mInstance == null)
                {
                    GameObject go = new GameObject("CameraFade");
                    mInstance = go.AddComponent<CameraFade>();
                }
            }

            return mInstance;
        }
    }

    void Awake()
    {
        if (mInstance == null)
        {
            mInstance = this;
            // Awake keeps only the first instance; later copies remain but never become the active
            // one.
            instance.init();
        }
    }

    public void init()
    {
        instance.fadeTexture = new Texture2D(1, 1);
        instance.backgroundStyle.normal.background = instance.fadeTexture;
    }

    void OnGUI()
    {
        if (hasFinishedFade)
        {
            // while a fade is not in progress, keep applying the target color for greater consistency and error-checking

            SetScreenOverlayColor(instance.targetScreenOverlayColor);
        }
        else if (!hasFinishedFade && Time.realtimeSinceStartup > instance.fadeDelay && instance.lastFadeFrame != Time.frameCount)
        {
            instance.lastFadeFrame = Time.frameCount;
            // while a fade is in progress, simply change the current color value according to the delta-color value
            Color newColor = instance.deltaColor * Time.deltaTime;
            // Finished once the remaining alpha gap is smaller than this frame's step, so the
            // final step snaps to the target instead of overshooting it.
            if (Mathf.Abs(instance.currentScreenOverlayColor.a - instance.targetScreenOverlayColor.a) < Mathf.Abs(newColor.a))
            {
                hasFinishedFade = true;
            }
            else
            {
                SetScreenOverlayColor(instance.currentScreenOverlayColor + (instance.deltaColor * Time.deltaTime));
            }

            if (hasFinishedFade)
            {
                SetScreenOverlayColor(instance.targetScreenOverlayColor);

                // A full fade to opaque turns every camera off before the finish callback, which
                // then runs from the coroutine; other fades call it right away.
                if (instance.targetScreenOverlayColor.a == 1)
                {
                    // This hack alleviates an issue where if a Render Texture, which is not first camera, is enabled 
                    // as you finish the fade the texture "blinks" through the black before disabling.
                    // it seems like the GUI.Label overrides the rendertexture frame until it re-renders.
                    ClearCameras();
                }
                else if (instance.onFadeFinish != null)
                {
                    instance.onFadeFinish();
                }
            }
        }

        // Reads this component's own field and not the instance's; on a second CameraFade these
        // values can differ.
        if (currentScreenOverlayColor.a > 0.0f)
        {
            GUI.depth = instance.fadeGUIDepth;
            // The rectangle starts at -10 so the screen edges are fully covered.
            GUI.Label(new Rect(-10, -10, Screen.width + 10, Screen.height + 10), instance.fadeTexture, instance.backgroundStyle);
        }
    }

    void ClearCameras()
    {
        if (!isClearing)
        {
            isClearing = true;
            StartCoroutine(ClearCamerasThread());
        }
    }

    IEnumerator ClearCamerasThread()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();

        Camera[] activeCameras = FindObjectsOfType<Camera>();
        foreach (Camera cam in activeCameras)
        {
            cam.clearFlags = CameraClearFlags.SolidColor;
            // hack fix - make the background color of the camera the fade color before telling the camera 
            // to stop rendering.  This avoids a frame of a "day end" shot - which triggers this in... hacky...
            cam.backgroundColor = instance.targetScreenOverlayColor;
            // A culling mask of 0 renders nothing, so each camera only clears to the fade colour.
            cam.cullingMask = 0;
        }

        // need to anticipate camera moves during this time, so need to make sure we have another finished frame of rendering
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();

        // then finally stop rendering to the camera after clear flags has been changed.
        SetScreenOverlayColor(new Color(0, 0, 0, 0));

        if (instance.onFadeFinish != null)
        {
            instance.onFadeFinish();
        }
    }

    static void SetScreenOverlayColor(Color newScreenOverlayColor)
    {
        instance.currentScreenOverlayColor = newScreenOverlayColor;
        instance.fadeTexture.SetPixel(0, 0, instance.currentScreenOverlayColor);
        instance.fadeTexture.Apply();
    }

    /// <summary>
    /// A duration of 0 or less sets the colour at once and ends the fade there. A null callback
    /// keeps the previous one.
    /// </summary>
    public static void StartAlphaFade(Color newScreenOverlayColor, bool isFadeIn, float fadeDuration, float fadeDelay = -1, System.Action OnFadeFinish = null)
    {
        hasFinishedFade = false;
        isClearing = false;

        if (fadeDuration <= 0)
        {
            instance.targetScreenOverlayColor = newScreenOverlayColor;
            SetScreenOverlayColor(newScreenOverlayColor);
            hasFinishedFade = true;
        }
        else
        {
            if (OnFadeFinish != null)
            {
                instance.onFadeFinish = OnFadeFinish;
            }

            if (fadeDelay > 0)
            {
                instance.fadeDelay = Time.realtimeSinceStartup + fadeDelay;
            }
            else
            {
                // Any value below the current realtime means there is no delay.
                instance.fadeDelay = -100;
            }

            if (isFadeIn)
            {
                instance.targetScreenOverlayColor = new Color(newScreenOverlayColor.r, newScreenOverlayColor.g, newScreenOverlayColor.b, 0);
                SetScreenOverlayColor(newScreenOverlayColor);
            }
            else
            {
                instance.targetScreenOverlayColor = newScreenOverlayColor;
                SetScreenOverlayColor(new Color(newScreenOverlayColor.r, newScreenOverlayColor.g, newScreenOverlayColor.b, 0));
            }

            instance.deltaColor = (instance.targetScreenOverlayColor - instance.currentScreenOverlayColor) / fadeDuration;
        }
    }

    void Die()
    {
        mInstance = null;
        Destroy(gameObject);
    }

    void OnApplicationQuit()
    {
        // release reference on exit
        mInstance = null;
    }
}
