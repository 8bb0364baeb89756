/*
 * Turns a collider-bearing object into a button that can be tapped and can also be dragged. IsHeld
 * does the core work: it checks visibility, then touches, then the left mouse button, then an
 * optional Input Manager button, and records where the press landed relative to the object.
 * IsTapped and IsMouseOver are thin entries over IsHeld and IsScreenPointInColliderXY. Hits are
 * confirmed by an XY bounds test followed by a raycast limited to the object's own layer. The
 * static Button2D.externalTapHeld flag is set on each successful press and cleared by Update once
 * all input is released; while it is set, buttons that don't already hold the press ignore new
 * presses.
 */
using UnityEngine;

public class ButtonIn3D : MonoBehaviour
{
    public bool isDragable = false;
    /// <summary>
    /// When true, only one draggable button may follow the input at a time, and the static
    /// buttonBeingDragged records which one has claimed the drag.
    /// </summary>
    public bool isOneAtATimeDrag = true;
    /// <summary>
    /// Shared by all instances. UpdateDragPosition sets it when a one-at-a-time drag starts, and
    /// the same button clears it once it is no longer held.
    /// </summary>
    static ButtonIn3D buttonBeingDragged;
    public Camera inputCamera;

    public string keyMappingName = string.Empty; // this is handy when attached to a virtual control that can also be controlled with a key

    /// <summary>
    /// True while this button owns the current press. Non-draggable buttons clear it at the start
    /// of each IsHeld call, so they re-test every time. Draggable buttons keep it, so a drag
    /// survives the pointer leaving the collider.
    /// </summary>
    bool wasHeld = false;
    /// <summary>
    /// Index of the touch that started the press, compared with the loop index in IsHeld. Nothing
    /// resets it, so it only matters while wasHeld is true.
    /// </summary>
    int wasHeldIndex = -1;

    /// <summary>
    /// World-space gap between the press point and the object's position, with Z zeroed, so
    /// dragging keeps the grab point under the finger instead of snapping the centre to it.
    /// </summary>
    Vector3 holdOffset;
    /// <summary>
    /// World-space point under the current press, with Z forced to the object's Z.
    /// UpdateDragPosition places the object at holdPosition minus holdOffset.
    /// </summary>
    Vector3 holdPosition;

    void Start()
    {
        if (inputCamera == null)
        {
            inputCamera = Camera.main;
        }
    }

    /// <summary>
    /// Two-stage hit test. First the screen point becomes a world point at the
    /// camera-to-bounds-centre distance and is tested in X and Y against the collider's bounds
    /// doubled in size, which loosens the test. Then a ray through the same screen point must hit
    /// this GameObject first. Example: bounds centred at (0,0) with size (2,2) become size (4,4),
    /// so a world point at (1.5,0) passes the first stage though it lies outside the real bounds.
    /// </summary>
    public bool IsScreenPointInColliderXY(Collider test, Vector3 screenPoint, bool showDebug)
    {
        if (inputCamera == null)
        {
            inputCamera = Camera.main;
        }
        Bounds scaledBounds = test.bounds;
        scaledBounds.size *= 2;

        screenPoint.z = (test.bounds.center - inputCamera.transform.position).magnitude;

        Vector3 testWorldPoint = inputCamera.ScreenToWorldPoint(screenPoint);

        if (IsWorldPointInColliderXY(test, scaledBounds, testWorldPoint, showDebug))
        {
            RaycastHit hitinfo;
            // Only colliders on this object's own layer are considered, so geometry on other
            // layers cannot block the click. A different object on the same layer in front still
            // makes it a miss.
            int menuLayerMask = 1 << gameObject.layer;
            if (Physics.Raycast(inputCamera.ScreenPointToRay(screenPoint), out hitinfo, Mathf.Infinity, menuLayerMask))
            {
                if (hitinfo.collider.gameObject == this.gameObject)
                {
                    if (showDebug)
                    {
                        Debug.Log("ButtonIn3D::IsScreenPointInColliderXY - button hit!");
                    }
                    return true;
                }
                else
                {
                    if (showDebug)
                    {
                        Debug.Log("ButtonIn3D::IsScreenPointInColliderXY - button miss.  Hit '" + hitinfo.collider.name + "' instead.");
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Pure XY containment against the given bounds: Z is ignored and points exactly on an edge
    /// count as inside. The collider is used only for names in the debug messages, which print its
    /// unscaled bounds.
    /// </summary>
    public static bool IsWorldPointInColliderXY(Collider test, Bounds bounds, Vector3 worldPoint, bool showDebug)
    {
        if (worldPoint.x < bounds.min.x)
        {
            if (showDebug)
            {
                Debug.Log("ButtonIn3D::IsWorldPointInColliderXY point is OUTSIDE collider '" + test.name + "' in -X direction.\nWorld point: " + worldPoint + " - bounds: " + test.bounds.ToString());
            }
            return false;
        }
        if (worldPoint.y < bounds.min.y)
        {
            if (showDebug)
            {
                Debug.Log("ButtonIn3D::IsWorldPointInColliderXY point is OUTSIDE collider '" + test.name + "' in -Y direction.\nWorld point: " + worldPoint + " - bounds: " + test.bounds.ToString());
            }
            return false;
        }
        if (worldPoint.x > bounds.max.x)
        {
            if (showDebug)
            {
                Debug.Log("ButtonIn3D::IsWorldPointInColliderXY point is OUTSIDE collider '" + test.name + "' in +X direction.\nWorld point: " + worldPoint + " - bounds: " + test.bounds.ToString());
            }
            return false;
        }
        if (worldPoint.y > bounds.max.y)
        {
            if (showDebug)
            {
                Debug.Log("ButtonIn3D::IsWorldPointInColliderXY point is OUTSIDE collider '" + test.name + "' in +Y direction.\nWorld point: " + worldPoint + " - bounds: " + test.bounds.ToString());
            }
            return false;
        }

        if (showDebug)
        {
            Debug.Log("ButtonIn3D::IsWorldPointInColliderXY point is in collider '" + test.name + "'");
        }
        return true;
    }

    /// <summary>
    /// Casts from the point toward the collider's bounds centre, going no farther than the centre.
    /// A ray starting outside has to cross the surface and report a hit, so a hit means outside and
    /// no hit is read as inside.
    /// </summary>
    public static bool IsInside(Collider test, Vector3 point)
    {
        Vector3 center;
        Vector3 direction;
        Ray ray;
        RaycastHit hitInfo;
        bool hit;

        // Use the collider's center as a relative origin (point)
        // for our raycast.  This allows the raycast to work even
        // if the ray's origin is outside of the collider's bounds.
        center = test.bounds.center;

        direction = center - point;
        ray = new Ray(point, direction);

        hit = test.Raycast(ray, out hitInfo, direction.magnitude);

        return !hit;
    }

    public void Update()
    {
        if (inputCamera == null)
        {
            inputCamera = Camera.main;
        }

        // The shared press flag is released only when no touch exists and the left mouse button is
        // up; the loop only detects whether any touch is present.
        if (Button2D.externalTapHeld)
        {
            bool isSomethingActive = false;
            for (var i = 0; i < Input.touchCount; ++i)
            {
                isSomethingActive = true;
            }

            if (Input.GetMouseButton(0))
            {
                isSomethingActive = true;
            }

            if (!isSomethingActive)
            {
                Button2D.externalTapHeld = false;
            }
        }

        // Draggable buttons poll IsHeld every frame through UpdateDragPosition, so they track
        // input without any other caller.
        if (isDragable)
        {
            UpdateDragPosition();
        }
    }

    /// <summary>
    /// Snaps the object's position onto the current input point (the first touch if any, else the
    /// mouse) with a zero offset, and marks it held. Any Rigidbody first loses gravity and, if
    /// non-kinematic, its velocity. inputCamera must already be set.
    /// </summary>
    public void PinToInput()
    {
        if (this.GetComponent<Rigidbody>())
        {
            if (!GetComponent<Rigidbody>().isKinematic)
            {
                GetComponent<Rigidbody>().velocity = Vector3.zero;
            }
            GetComponent<Rigidbody>().useGravity = false;
        }

        Vector3 mousePos = Input.mousePosition;
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            mousePos = touch.position;
        }

        // Depth for ScreenToWorldPoint: the camera-to-object distance along Z.
        float dist = transform.position.z - inputCamera.transform.position.z;
        mousePos.z = dist;

        mousePos = inputCamera.ScreenToWorldPoint(mousePos);

        // set every time we successfully click now that this is potentially a button as well as a drag with "isOneAtATimeDrag"
        mousePos.z = this.transform.position.z;

        holdOffset = Vector3.zero;
        holdPosition = transform.position = mousePos;

        wasHeld = true;
    }

    public bool IsMouseOver(bool showDebug = false)
    {
        return IsScreenPointInColliderXY(GetComponent<Collider>(), Input.mousePosition, showDebug);
    }

    /// <summary>
    /// Press-start query. It passes setOnlyOnDown, so touches count only in their Began phase and
    /// the mouse and key only on their down frame.
    /// </summary>
    public bool IsTapped(bool showDebug = false)
    {
        if (!gameObject.activeSelf)
        {
            return false;
        }
        else if (IsHeld(true, showDebug))
        {
            Button2D.externalTapHeld = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reports whether this button is pressed by a touch, the left mouse button or the mapped key,
    /// checked in that order, and stores holdOffset and holdPosition for dragging. With
    /// setOnlyOnDown, a press counts only on the frame it starts. An inactive object, a renderer
    /// whose _Color or _TintColor alpha is 0, and a press owned by another button each return false
    /// before any input is read.
    /// </summary>
    public bool IsHeld(bool setOnlyOnDown = false, bool showDebug = false)
    {
        if (!gameObject.activeSelf)
        {
            if (showDebug)
            {
                Debug.Log("ButtonIn3D::IsHeld '" + name + "' - gameobject is disabled.  Returning false");
            }
            wasHeld = false;
            return false;
        }

        Color currentColor = Color.white;
        if (GetComponent<Renderer>())
        {
            if (GetComponent<Renderer>().material.HasProperty("_Color"))
            {
                currentColor = GetComponent<Renderer>().material.color;
            }
            else if (GetComponent<Renderer>().material.HasProperty("_TintColor"))
            {
                currentColor = GetComponent<Renderer>().material.GetColor("_TintColor");
            }
        }

        // A renderer whose material has neither colour property keeps white with alpha 1 and
        // passes.
        if (GetComponent<Renderer>() && currentColor.a == 0)
        {
            if (showDebug)
            {
                Debug.Log("ButtonIn3D::IsHeld '" + name + "' - gameobject is transparent.  Returning false");
            }
            wasHeld = false;
            return false;
        }

        // A press owned elsewhere blocks new presses here, while a button that already holds the
        // press carries on.
        if (Button2D.externalTapHeld && !wasHeld)
        {
            if (showDebug)
            {
                Debug.Log("ButtonIn3D::IsHeld '" + name + "' - externalTapHeld.  Returning false");
            }
            wasHeld = false;
            return false;
        }

        if (!isDragable)
        {
            wasHeld = false;
        }

        for (int i = 0; i < Input.touchCount; ++i)
        {
            // A new touch press is taken only when nothing is held yet; with setOnlyOnDown the
            // touch must also be in its Began phase.
            if (IsScreenPointInColliderXY(GetComponent<Collider>(), Input.GetTouch(i).position, showDebug) && !wasHeld)
            {
                if (Input.GetTouch(i).phase == TouchPhase.Began || !setOnlyOnDown)
                {
                    holdOffset = Input.GetTouch(i).position;
                    holdOffset.z = transform.position.z - inputCamera.transform.position.z;
                    // Example: with the camera at Z 0, a touch converting to (1, 2, 10) on an
                    // object at (0, 0, 10) gives holdOffset (1, 2, 0).
                    holdOffset = inputCamera.ScreenToWorldPoint(holdOffset);
                    holdOffset -= transform.position;
                    holdOffset.z = 0;

                    wasHeld = true;
                    wasHeldIndex = i;
                }
            }

            // Only the touch that started the press reports it, and with setOnlyOnDown only on its
            // Began frame. Other touches fall through to the mouse and key checks.
            if (i == wasHeldIndex && wasHeld && (!setOnlyOnDown || Input.GetTouch(i).phase == TouchPhase.Began))
            {
                holdPosition = Input.GetTouch(i).position;
                holdPosition.z = transform.position.z - inputCamera.transform.position.z;
                holdPosition = inputCamera.ScreenToWorldPoint(holdPosition);

                // set every time we successfully click now that this is potentially a button as well as a drag with "isOneAtATimeDrag"
                holdPosition.z = this.transform.position.z;

                Button2D.externalTapHeld = true;

                return true;
            }
        }

        // For a draggable button, once wasHeld is set the press holds while the mouse button is
        // down, even after the cursor leaves the collider.
        if ((setOnlyOnDown && Input.GetMouseButtonDown(0)) || (!setOnlyOnDown && Input.GetMouseButton(0)))
        {
            if (IsScreenPointInColliderXY(GetComponent<Collider>(), Input.mousePosition, showDebug) && !wasHeld)
            {
                if (showDebug)
                {
                    Debug.Log("ButtonIn3D - WASCLICKED: " + name + " - setOnlyOnDown: " + setOnlyOnDown + " - MouseButtonDown: " + Input.GetMouseButtonDown(0));
                }

                wasHeld = true;

                holdOffset = Input.mousePosition;
                holdOffset.z = transform.position.z - inputCamera.transform.position.z;
                holdOffset = inputCamera.ScreenToWorldPoint(holdOffset);
                holdOffset -= transform.position;
                holdOffset.z = 0;
            }
            else
            {
                if (showDebug)
                {
                    Debug.Log("ButtonIn3D - CLICK OUTSIDE COLLIDER OR WAS HELD: " + name + " - wasHeld: " + wasHeld + " - setOnlyOnDown: " + setOnlyOnDown + " - MouseButtonDown: " + Input.GetMouseButtonDown(0));
                }
            }

            if (wasHeld)
            {
                holdPosition = Input.mousePosition;
                holdPosition.z = transform.position.z - inputCamera.transform.position.z;
                holdPosition = inputCamera.ScreenToWorldPoint(holdPosition);

                // set every time we successfully click now that this is potentially a button as well as a drag with "isOneAtATimeDrag"
                holdPosition.z = this.transform.position.z;

                Button2D.externalTapHeld = true;

                return true;
            }
        }

        // The key counts as a press with no position test and leaves holdOffset and holdPosition
        // unchanged.
        if (keyMappingName != string.Empty)
        {
            if ((setOnlyOnDown && Input.GetButtonDown(keyMappingName)) || (!setOnlyOnDown && Input.GetButton(keyMappingName)))
            {
                if (showDebug)
                {
                    Debug.Log("ButtonIn3D::IsHeld '" + name + "' - keyMappingName was HIT! Returning TRUE");
                }

                Button2D.externalTapHeld = true;
                wasHeld = true;

                return true;
            }
        }

        // A tap query finds no new press here; a drag still in progress stays held.
        if (!setOnlyOnDown)
        {
            wasHeld = false;
        }

        return false;
    }

    /// <summary>
    /// Moves a draggable object to follow its press. If another button owns the one-at-a-time drag,
    /// this one still counts as held but does not move. Continuing the earlier example, a later
    /// hold position of (3, 2, 10) places the object at (2, 0, 10).
    /// </summary>
    public void UpdateDragPosition()
    {
        bool isPinnedToInput = false;
        if (isDragable)
        {
            if (IsHeld(false, false))
            {
                if (isOneAtATimeDrag && buttonBeingDragged != this && buttonBeingDragged != null)
                {
                    // another button is already being dragged
                }
                else
                {
                    if (isOneAtATimeDrag)
                    {
                        buttonBeingDragged = this;
                    }

                    if (this.GetComponent<Rigidbody>())
                    {
                        if (!GetComponent<Rigidbody>().isKinematic)
                        {
                            GetComponent<Rigidbody>().velocity = Vector3.zero;
                        }
                        GetComponent<Rigidbody>().useGravity = false;
                    }
                    transform.position = holdPosition - holdOffset;
                    isPinnedToInput = true;
                }
            }
            else if (buttonBeingDragged == this) // if we are no longer being held, and we were being remove
            {
                buttonBeingDragged = null;
            }
        }

        // Gravity comes back on whenever the object was not moved this call, including while
        // another button owns the drag.
        if (!isPinnedToInput && this.GetComponent<Rigidbody>())
        {
            GetComponent<Rigidbody>().useGravity = true;
        }
    }
}
