using UnityEngine;

/// <summary>
/// Screen-space button or drag handle on a GUITexture, the 2D twin of ButtonIn3D, driven by touches
/// or the left mouse button; both share externalTapHeld so one press is claimed by a single
/// control.
/// </summary>
public class Button2D : MonoBehaviour
{
    public bool isDragable = false;

    /// <summary>
    /// Set by the control that takes a press and cleared once no touch and no left mouse button
    /// remain; while it is set, controls that are not already holding ignore input.
    /// </summary>
    public static bool externalTapHeld = false;

    bool wasHeld = false;
    /// <summary>
    /// Index into Input.touches of the finger that started the hold, as in ButtonIn3D.
    /// </summary>
    int wasHeldIndex = -1;

    /// <summary>
    /// Viewport points (0 to 1 across the screen), the space a GUITexture's position is in.
    /// </summary>
    Vector3 holdOffset;
    Vector3 holdPosition;

    void Update()
    {
        if (externalTapHeld && Input.touchCount == 0 && !Input.GetMouseButton(0))
        {
            externalTapHeld = false;
        }

        if (isDragable)
        {
            UpdateDragPosition();
        }
    }

    /// <summary>
    /// A tap is a press that began this frame inside the GUITexture's screen rect.
    /// </summary>
    public bool IsTapped()
    {
        if (!gameObject.activeSelf)
        {
            return false;
        }
        return IsHeld(true);
    }

    bool IsHeld(bool setOnlyOnDown)
    {
        if (externalTapHeld && !wasHeld)
        {
            return false;
        }

        // A plain button tests input afresh on every call; a draggable one stays attached while
        // the pointer moves off it.
        if (!isDragable)
        {
            wasHeld = false;
        }

        GUITexture guiTexture = GetComponent<GUITexture>();

        for (int i = 0; i < Input.touchCount; ++i)
        {
            Touch touch = Input.GetTouch(i);
            if (!wasHeld && guiTexture.HitTest(touch.position) && (touch.phase == TouchPhase.Began || !setOnlyOnDown))
            {
                holdOffset = ScreenToViewport(touch.position) - transform.position;
                holdOffset.z = 0;
                wasHeld = true;
                wasHeldIndex = i;
            }

            if (i == wasHeldIndex && wasHeld)
            {
                holdPosition = ScreenToViewport(touch.position);
                externalTapHeld = true;
                return true;
            }
        }

        if ((setOnlyOnDown && Input.GetMouseButtonDown(0)) || (!setOnlyOnDown && Input.GetMouseButton(0)))
        {
            if (!wasHeld && guiTexture.HitTest(Input.mousePosition))
            {
                holdOffset = ScreenToViewport(Input.mousePosition) - transform.position;
                holdOffset.z = 0;
                wasHeld = true;
            }

            if (wasHeld)
            {
                holdPosition = ScreenToViewport(Input.mousePosition);
                externalTapHeld = true;
                return true;
            }
        }

        wasHeld = false;
        return false;
    }

    /// <summary>
    /// Moves the texture with the pointer, keeping the point where it was grabbed under it.
    /// </summary>
    void UpdateDragPosition()
    {
        if (IsHeld(false))
        {
            Vector3 position = holdPosition - holdOffset;
            position.z = transform.position.z;
            transform.position = position;
        }
    }

    static Vector3 ScreenToViewport(Vector3 screenPoint)
    {
        return new Vector3(screenPoint.x / Screen.width, screenPoint.y / Screen.height, 0);
    }
}
