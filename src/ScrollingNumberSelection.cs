/*
 * A drag-to-spin number picker. The collider is stretched, and copies of numberText are placed
 * above and below a centre text and parented to it, so the whole stack moves together. Update
 * turns touch or mouse drag into userInputMoveRate and moves the centre text by it. When the text
 * passes half a row, it is shifted back by a full row and value steps by one, wrapping between min
 * and max. After release, slow motion either completes the step or eases back to centre, and every
 * text fades with its distance from the widget.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class ScrollingNumberSelection : MonoBehaviour
{

	#region Public Members

	//textmesh for numbers
	public TextMesh numberText;

    //bounds of selection
    public int min = -10;
    public int max = 10;
    public int value = 1;

    /// <summary>
    /// Number of rows shown on each side of the centre; it also sets the distance over which texts
    /// fade out.
    /// </summary>
    public int additionalNumbersToShow = 2;

    /// <summary>
    /// Passed to int.ToString, so standard numeric format strings apply.
    /// </summary>
    public string formatString = string.Empty;

    public bool showDebug = false;

	#endregion
	
	#region Private Members
		
		TextMesh currentNumberText;
		
		TextMesh[] lowerNumberTexts;
		
		TextMesh[] higherNumberTexts;

		/// <summary>
		/// World height of one row, read from the collider before it is enlarged.
		/// </summary>
		float sizeY;
		
		//! Last position that the user touched
		Vector2 lastTouchPosition = new Vector2(0f, 0f);
		Vector3 lastMousePosition = new Vector3(-1, -1, -1);

		float userInputMoveRate = 0;
		
		/// <summary>
		/// True while a press that began on the collider continues, even if the pointer then leaves
		/// it.
		/// </summary>
		bool wasHeld = false;
		
		/// <summary>
		/// Distance at which UpdateColorByDistance reaches zero alpha.
		/// </summary>
		float maxSizeY {
			get {
				return sizeY * additionalNumbersToShow;
			}
		}
	
	#endregion

	#region Running the Widget
	
	void Start()
	{
		// Get size of a single number
		sizeY = GetComponent<Collider>().bounds.size.y;
		
		// Increase size to show multiple numbers
        Vector3 newSize = GetComponent<BoxCollider>().size;
        // Multiplies the collider height by additionalNumbersToShow + 1, e.g. 3 times for the
        // default of 2.
        newSize.y *= additionalNumbersToShow + 1;
        GetComponent<BoxCollider>().size = newSize;
		
		// Create actual textMesh
        currentNumberText = InstantiateNumberText();
		
        lowerNumberTexts = new TextMesh[additionalNumbersToShow];
        for (int i = 0; i < additionalNumbersToShow; i++)
        {
			lowerNumberTexts[i] = InstantiateNumberText();
			// Lower values sit above the centre and higher values below it, so an upward drag
			// brings higher values to the middle.
			lowerNumberTexts[i].transform.position += new Vector3(0, sizeY * (i + 1), 0);
            // Parented to the centre text, so moving that one transform moves the whole stack.
            lowerNumberTexts[i].transform.parent = currentNumberText.transform;
        }
		
        higherNumberTexts = new TextMesh[additionalNumbersToShow];
        for (int i = 0; i < additionalNumbersToShow; i++)
        {
			higherNumberTexts[i] = InstantiateNumberText();
			higherNumberTexts[i].transform.position -= new Vector3(0, sizeY * (i + 1), 0);
            higherNumberTexts[i].transform.parent = currentNumberText.transform;
        }
	}
	
	TextMesh InstantiateNumberText()
	{
        GameObject numberTextClone = (GameObject)Instantiate(numberText.gameObject);
        TextMesh textMesh = numberTextClone.GetComponent<TextMesh>();
        // Each clone starts at the widget's centre under this transform; callers then offset it by
        // whole rows.
        textMesh.transform.position = transform.position;
        textMesh.transform.parent = transform;
		
		return textMesh;
	}
	
    void OnGUI()
    {
        if (showDebug)
            GUI.Label(new Rect(20, 20, 300, 300), "touchDragRate: " + userInputMoveRate.ToString() + "\ny: " + currentNumberText.transform.localPosition.y);
    }
	
    void FixedUpdate()
    {
        userInputMoveRate = Mathf.Lerp(userInputMoveRate, 0, Time.fixedDeltaTime * 2);
    }
	
    void Update()
    {
        if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
        {
            lastTouchPosition = Input.touches[0].position;
        }
		
		if (Input.GetMouseButton(0)) {
			if (lastMousePosition.x == -1) {
                lastMousePosition = Input.mousePosition;
			}
        } else {
            lastMousePosition = new Vector3(-1, -1, -1);
        }
        CheckForHold();
		
		// touch and drag behavior
		if (wasHeld) {
			// Touch drag: the pixel move as a fraction of screen height * 10, lerped at 0.9 toward
			// the new rate.
			if (Input.touchCount > 0 && (Input.touches[0].phase == TouchPhase.Moved || Input.touches[0].phase == TouchPhase.Stationary))
			{
				float touchDragRateThisFrame = Input.touches[0].position.y - lastTouchPosition.y;
				lastTouchPosition = Input.touches[0].position;
				userInputMoveRate = Mathf.Lerp(userInputMoveRate, touchDragRateThisFrame / Screen.height * 10, 0.9f);
			} else if (Input.mousePresent) {
                // lastMousePosition is captured earlier in this Update on the first frame of a
                // press, so the first mouse delta is zero.
                float mouseDragRateThisFrame = Input.mousePosition.y - lastMousePosition.y;
                lastMousePosition = Input.mousePosition;
                // Example: on a 1000 px screen, a 20 px move gives 0.3, which is blended in at 30%
                // per frame.
                float mouseDragRateFactored = mouseDragRateThisFrame / Screen.height * 15;
                userInputMoveRate = Mathf.Lerp(userInputMoveRate, mouseDragRateFactored, 0.3f);
			}
		}
		
        // Capped just under one row per frame, so a single snap below is always enough to bring
        // the text back within half a row.
        userInputMoveRate = Mathf.Clamp(userInputMoveRate, -sizeY * 0.99f, sizeY * 0.99f);
		
        currentNumberText.transform.localPosition += new Vector3(0, userInputMoveRate, 0);
		
		// Spring back if the number doesn't complete the cycle
        if (Mathf.Abs(userInputMoveRate) < 0.02f && !wasHeld)
        {
            if (currentNumberText.transform.localPosition.y < -sizeY/2)
            {
                userInputMoveRate = -0.02f;
            }
            else if (currentNumberText.transform.localPosition.y > sizeY/2)
            {
                userInputMoveRate = 0.02f;
            }
            else
            {
                currentNumberText.transform.localPosition = Vector3.Lerp(currentNumberText.transform.localPosition, Vector3.zero, Time.deltaTime * 4);
            }
        }
		
		// Reset the current number text back to the middle of the stack, incrementing or decrementing the value at a bounds
		// Value is incrememented if number moves up, decremented if it moves down
        if (currentNumberText.transform.localPosition.y > sizeY - sizeY/2)
        {
            currentNumberText.transform.localPosition -= new Vector3(0, sizeY, 0);
            value = GetBoundedValue(value + 1);
        }
        if (currentNumberText.transform.localPosition.y < -sizeY + sizeY/2)
        {
            currentNumberText.transform.localPosition += new Vector3(0, sizeY, 0);
            value = GetBoundedValue(value - 1);
        }
		
		// Runs every frame, so both the labels and the fades follow the stack's current position.
		UpdateDisplayedValues();
    }
	
	void UpdateDisplayedValues()
	{
		currentNumberText.text = value.ToString(formatString);
        UpdateColorByDistance(currentNumberText.gameObject);
		
        for (int i = 0; i < lowerNumberTexts.Length; i++)
        {
            lowerNumberTexts[i].text = GetBoundedValue(value - (1 + i)).ToString(formatString);
            UpdateColorByDistance(lowerNumberTexts[i].gameObject);
        }
        for (int i = 0; i < higherNumberTexts.Length; i++)
        {
            higherNumberTexts[i].text = GetBoundedValue(value + (1 + i)).ToString(formatString);
            UpdateColorByDistance(higherNumberTexts[i].gameObject);
        }	
	}
	
	#endregion
	
	#region Touch and Drag
	
    void CheckForHold() {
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
            if (Physics.Raycast(Camera.main.ScreenPointToRay(touchPosition), out hit))
            {
                if (hit.collider.gameObject == gameObject && !wasHeld)
                {
                    wasHeld = true;
                }
            }
        }
        else
        {
            wasHeld = false;
        }
    }
	
	#endregion
	
	#region Manipulation and Bounds
	
    /// <summary>
    /// Wraps around between min and max inclusive, e.g. with min -10 and max 10, 11 becomes -10 and
    /// -12 becomes 9.
    /// </summary>
    int GetBoundedValue(int amount)
    {
        if (amount > max)
        {
            amount = min + (amount - max) - 1;
        }
        if (amount < min)
        {
            amount = max + (amount - min) + 1;
        }

        return amount;
    }
	
    void UpdateColorByDistance(GameObject targetObject)
    {
        // Alpha falls linearly from 1 at the widget centre to 0 at maxSizeY away; with sizeY 1 and
        // 2 extra rows, a text one row off has alpha 0.5.
        float yDifference = Mathf.Abs(targetObject.transform.position.y - transform.position.y);
        Color numberColor = targetObject.GetComponent<Renderer>().material.color;
        numberColor.a = 1 - (yDifference) / maxSizeY;
        targetObject.GetComponent<Renderer>().material.color = numberColor;
    }
	
	#endregion
}
