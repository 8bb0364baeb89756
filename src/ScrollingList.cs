/*
 * Lays out a vertical list of GameObjects inside this object's box collider and scrolls it by
 * touch drag, mouse drag, mouse wheel or an optional ScrollbarWithEvents. Each Update positions
 * every item from scrollOffset, hides items too close to the top or bottom edge, and syncs the
 * scrollbar. It then runs CheckForHold, which raycasts the pointer against the collider and picks
 * the touched item from its distance below the top. A continuing press sets heldItem, and a
 * release after little movement sets tappedItem for one frame. Drag speed goes into
 * userInputMoveRate, which FixedUpdate decays so scrolling coasts to a stop, and scrollOffset is
 * clamped between 0 and (count - 1) * spacing.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(BoxCollider))]
public class ScrollingList : MonoBehaviour
{
	#region Public Members
	
    /// <summary>
    /// Scales pointer travel into scroll travel: the per-frame rate is drag pixels / screen height
    /// * 10 * scrollRatio for touch and * 12 * scrollRatio for mouse.
    /// </summary>
    public float scrollRatio = 0.9f;
    public List<GameObject> scrollingItems;
    /// <summary>
    /// Vertical world distance between item centres; it also sets the scroll range and the slot
    /// size used by the tap hit test.
    /// </summary>
    public float spacing;

    // Most recently held item
    public GameObject heldItem { get; private set; }

    // Most recently tapped item
    public GameObject tappedItem { get; private set; }
	
    // Index of the most recently tapped item
    public int tappedItemIndex { get; private set; }

    // Control with a scrollbar
    public ScrollbarWithEvents alignedScrollbar;

    /// <summary>
    /// While true, CheckForHold ignores all input until every touch and the mouse button are
    /// released, so a press that started on empty space never grabs the list.
    /// </summary>
    public bool tapOrHoldElsewhere = true;

	#endregion
	
	#region Private Members
		
    //! Last position that the user touched
    Vector2 lastTouchPosition = new Vector2(0f, 0f);
    /// <summary>
    /// An x of -1 marks that no mouse drag is in progress; a real press overwrites it on its first
    /// frame.
    /// </summary>
    Vector3 lastMousePosition = new Vector3(-1, -1, -1);

    //! Label to indicate more content
    GameObject scrollForMoreLabel;

    /// <summary>
    /// Distance added to scrollOffset each frame: drags set it, and FixedUpdate eases it toward
    /// zero to give momentum.
    /// </summary>
    float userInputMoveRate = 0;
    /// <summary>
    /// Upward shift of every item in world units, kept between minScrollOffset and maxScrollOffset.
    /// </summary>
    float scrollOffset = 0;

    bool isScrolling;

    float heldTime = 0.0f;
    bool isHeld = false;

    /// <summary>
    /// isHeld as it was at the end of the previous Update; a change from true to false marks a
    /// release that may count as a tap.
    /// </summary>
    bool wasHeld;
    GameObject lastTouchedItem = null;
    int lastTouchedItemIndex = 0;
    /// <summary>
    /// Total absolute movement since the last frame without a hold; a value under 0.1 at release
    /// means a tap rather than a drag.
    /// </summary>
    float movementAccumulatedThisHold = 0.0f;

    // Prefab of the label to indicate there is more content
    static GameObject scrollForMorePrefab = null;
	
	#endregion

	// Use this for initialization
	void OnEnable()
	{
	    if (scrollForMorePrefab == null)
	    {
	        scrollForMorePrefab = Resources.Load("ScrollForMoreLabel") as GameObject;
	    }
		
	    // The label is created only once per list and kept under it, so enabling the list again
	    // reuses it.
	    if (scrollForMorePrefab && scrollForMoreLabel == null)
	    {
	        scrollForMoreLabel = Instantiate(scrollForMorePrefab) as GameObject;
	        scrollForMoreLabel.transform.parent = transform;
	    }

        ResetScroll();
	}

    /// <summary>
    /// Returns the list to its top with nothing held or tapped; a tappedItemIndex of -1 means no
    /// tap.
    /// </summary>
    public void ResetScroll()
    {
        scrollOffset = 0;
        userInputMoveRate = 0;
        heldItem = null;
        tappedItem = null;
        tappedItemIndex = -1;
        lastTouchedItem = null;
        lastTouchedItemIndex = 0;
        // A press still down at reset time is ignored until it is released.
        tapOrHoldElsewhere = true;

        lastMousePosition = new Vector3(-1, -1, -1);

        isHeld = false;
        movementAccumulatedThisHold = 0.0f;

        lastTouchPosition = new Vector2(0f, 0f);
        lastMousePosition = new Vector3(-1, -1, -1);
    }
	
	// Update is called once per frame
	public void Update()
	{
        if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
        {
            // Records where the finger landed, so the first drag delta is measured from that
            // point.
            lastTouchPosition = Input.touches[0].position;
        }
		
        if (Input.GetMouseButton(0))
        {
            if (lastMousePosition.x == -1)
            {
                lastMousePosition = Input.mousePosition;
            }
        } else {
            lastMousePosition = new Vector3(-1, -1, -1);
        }

		bool scrollingRequired = false;
        for (int i = 0; i < scrollingItems.Count; i++)
        {
            // Item i sits i * spacing below the top, centred half a spacing down and raised by
            // scrollOffset. For example, with top 5, spacing 1 and offset 0, item 0 is at 4.5 and
            // item 1 at 3.5.
            scrollingItems[i].transform.position = new Vector3(
                0,
                topPosition - (i * spacing) - spacing / 2 + scrollOffset,
                transform.position.z);
			
            // Check for item being off the top
            if (scrollingItems[i].transform.position.y > topPosition - (spacing / 3))
            {
                scrollingItems[i].gameObject.SetActive(false);
            }
				
            // Check for item near the bottom
            else if (scrollingItems[i].transform.position.y < bottomPosition + (spacing / 2))
            {
                scrollingItems[i].gameObject.SetActive(false);
                scrollingRequired = true;
            }
            else
            {
                scrollingItems[i].gameObject.SetActive(true);
            }
        }
		
        if (scrollForMoreLabel)
        {
            if (scrollingRequired)
                scrollForMoreLabel.SetActive(true);
            else
                scrollForMoreLabel.SetActive(false);
        }
		
        if (alignedScrollbar)
        {
            alignedScrollbar.numberOfSteps = 100000;
            // While the user drags the bar, the bar drives the list and the rest of Update is
            // skipped, including hold detection, clamping and the wasHeld update.
            if (alignedScrollbar.isHeld)
            {
                userInputMoveRate = 0;
                // A bar value of 1 is the top (offset 0) and 0 is the last item, hence the
                // inversion.
                scrollOffsetNormalized = 1 - alignedScrollbar.value;
                return;
            }
			
            if (scrollingItems.Count == 0)
            {
                // force scrollbar up when there are no assigned items
                alignedScrollbar.value = 1;
            }
            else
            {
                alignedScrollbar.value = (1 - scrollOffsetNormalized);
            }
        }
		
        // Must run before isHeld is read below, because it updates isHeld and lastTouchedItem from
        // this frame's pointer.
        CheckForHold();
        if (isHeld)
        {
            heldTime += Time.deltaTime;
			
            // Can be null when the press lands outside any item slot.
            heldItem = lastTouchedItem;
            tappedItem = null;
            tappedItemIndex = -1;
        }
        else
        {
            heldItem = null;

            // check for single tap
            if (wasHeld && movementAccumulatedThisHold < 0.1f)
            {
                tappedItem = lastTouchedItem;
                tappedItemIndex = lastTouchedItemIndex;
            }
            else
            {
                tappedItem = null;
                tappedItemIndex = -1;

            }
            heldTime = 0.0f;
            movementAccumulatedThisHold = 0.0f;
        }

        if (isHeld)
        {
            if (Input.touchCount > 0 && (Input.touches[0].phase == TouchPhase.Moved || Input.touches[0].phase == TouchPhase.Stationary))
            {
                // Example: on a 1000 px screen, a 50 px move with scrollRatio 0.9 gives 50 / 1000
                // * 10 * 0.9 = 0.45; a lerp factor of 0.99 makes the rate almost the raw value.
                float touchDragRateThisFrame = Input.touches[0].position.y - lastTouchPosition.y;
                lastTouchPosition = Input.touches[0].position;
                userInputMoveRate = Mathf.Lerp(userInputMoveRate, touchDragRateThisFrame / Screen.height * 10 * scrollRatio, 0.99f);
            } else if (Input.mousePresent && lastMousePosition.x != -1 ) {
                float mouseDragRateThisFrame = Input.mousePosition.y - lastMousePosition.y;
                lastMousePosition = Input.mousePosition;
                // Mouse drags replace the rate outright instead of lerping toward it.
                userInputMoveRate = mouseDragRateThisFrame / Screen.height * scrollRatio * 12;
            }
        }

        if (Input.GetAxis("Mouse ScrollWheel") != 0.0f)
        {
            // One wheel step of 0.1 shifts the normalized offset by 1 / (count - 1), which equals
            // one spacing of travel, i.e. one item toward the top. It also cancels any drag
            // momentum.
            scrollOffsetNormalized -= Input.GetAxis("Mouse ScrollWheel") * 10.0f / (scrollingItems.Count - 1);
            userInputMoveRate = 0.0f;
        }
        else
        {
            scrollOffset += userInputMoveRate;
        }

        // Cleared on every frame without a hold, so at release it holds roughly the travel made
        // during that hold.
        movementAccumulatedThisHold += Mathf.Abs(userInputMoveRate);

        scrollOffset = Mathf.Clamp(scrollOffset, minScrollOffset, maxScrollOffset);
		
        wasHeld = isHeld;
    }
    public void MoveByItemCount(int numberToMove)
    {
        // A normalized step of 1 / (count - 1) equals one spacing. For example, with 10 items,
        // moving 2 adds 2/9 of the range, which is 2 * spacing; the setter clamps the result.
        scrollOffsetNormalized += numberToMove * 1f / (scrollingItems.Count - 1);
    }
	
    void FixedUpdate()
    {
        // Momentum decay: with a fixedDeltaTime of 0.02, each physics step keeps 96% of the rate.
        userInputMoveRate = Mathf.Lerp(userInputMoveRate, 0, Time.fixedDeltaTime * 2);
    }

	#region Element Management
	
    public void AddArray(GameObject[] newObjectArray)
    {
        foreach (GameObject obj in newObjectArray) {
            Add(obj);
		}
	}
	
	/// <summary>
	/// Creates the list on first use and reparents the object under this one; the next Update
	/// positions it.
	/// </summary>
	public void Add(GameObject newObject)
	{
		if (scrollingItems == null)
		{
			scrollingItems = new List<GameObject>();
		}
		newObject.transform.parent = transform;
		scrollingItems.Add(newObject);
	}
	
	public void Delete(GameObject target)
	{
		// Only removes the item from layout; the GameObject keeps its parent and its last active
		// state.
		scrollingItems.Remove(target);
	}
	
	public void Clear()
	{
        scrollingItems.Clear();
        // Resets scrolling so the offset does not point past an empty list.
        ResetScroll(); 
    }
	
	#endregion
	
	#region Touch and Swipe
	
    /// <summary>
    /// Sets isHeld and lastTouchedItem from the current pointer, with the first touch taking
    /// priority over the mouse.
    /// </summary>
    void CheckForHold()
    {
        if (tapOrHoldElsewhere)
        {
            if (!Input.GetMouseButton(0) && Input.touchCount == 0)
            {
                tapOrHoldElsewhere = false;
            }
            else
            {
                return;
            }
        }
        if (Input.GetMouseButton(0) || Input.touchCount > 0)
        {
            Vector3 touchPosition;
            if (Input.touchCount > 0)
            {
                touchPosition = Input.touches[0].position;
            } else {
                touchPosition = Input.mousePosition;
            }
			
            RaycastHit hit;
            // Uses Camera.main, so hits are tested in that camera's view. A hit on another
            // collider leaves all state unchanged.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(touchPosition), out hit))
            {
                if (hit.collider.gameObject == gameObject)
                {
                    // check held item
                    float touchDistanceFromTopOfScrollingArea = hit.point.y - topPosition - scrollOffset;
                    // Truncating the distance below the top divided by spacing gives the slot.
                    // Example: with top 5, offset 1, spacing 1 and a hit at y 3.2, the distance is
                    // -2.8, so the slot is 2, whose item is centred at 3.5.
                    int touchedItemIndex = (int)(-touchDistanceFromTopOfScrollingArea / spacing);
                    if (touchedItemIndex >= 0 && touchedItemIndex < scrollingItems.Count)
                    {
                        lastTouchedItem = scrollingItems[touchedItemIndex];
                        lastTouchedItemIndex = touchedItemIndex;
                    }
                    else
                    {
                        lastTouchedItem = null;
                    }
					
                    // Set even when no item slot was hit; it is cleared only once no mouse button
                    // or touch is down.
                    isHeld = true;
                }
            }
            else
            {
                // A ray that hits nothing at all marks the press as elsewhere, so input is ignored
                // until release.
                tapOrHoldElsewhere = true;
            }
        } else {
            isHeld = false;
        }
    }
	
	#endregion

	#region Dimensions and Scrolling
	
	float topPosition
	{
		get
		{
			return GetComponent<Collider>().bounds.max.y;
		}
	}
	
	float bottomPosition
	{
		get
		{
			return GetComponent<Collider>().bounds.min.y;
		}
	}
	
	float minScrollOffset
	{
		get
		{
			return 0;
		}
	}

    float maxScrollOffset
    {
        get
        {
            // The largest offset brings the last item to the top slot, e.g. 13.5 for 10 items with
            // spacing 1.5.
            return (scrollingItems.Count - 1) * spacing;
        }
    }
	
    /// <summary>
    /// Scroll position as a 0..1 fraction of the range. The setter maps a fraction back to an
    /// offset and clamps it, and a zero range (as with a single item) pins the offset at 0.
    /// </summary>
    float scrollOffsetNormalized
    {
        get
        {
            if (scrollRange == 0)
            {
                return 0;
            }
            return (scrollOffset - minScrollOffset) / scrollRange;
        }
        set
        {
            if (scrollRange == 0)
            {
                scrollOffset = minScrollOffset;
                return;
            }
            scrollOffset = minScrollOffset + scrollRange * value;
            scrollOffset = Mathf.Clamp(scrollOffset, minScrollOffset, maxScrollOffset);
        }
    }

    float scrollRange
    {
        get
        {
            return maxScrollOffset - minScrollOffset;
        }
    }
	
	#endregion
}
