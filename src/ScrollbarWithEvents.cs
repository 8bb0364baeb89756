/*
 * Extends the UI Scrollbar with an isHeld flag that is true from pointer down until pointer up, so
 * ScrollingList can tell when the user is dragging the bar.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollbarWithEvents: Scrollbar
{
    public bool isHeld { get; private set; }
	
    protected override void Start()
    {
        isHeld = false;
        base.Start();
    }
	
    public override void OnPointerDown(PointerEventData eventData)
    {
        isHeld = true;
        base.OnPointerDown(eventData);
    }
	
    public override void OnPointerUp(PointerEventData eventData)
    {
        isHeld = false;
        base.OnPointerUp(eventData);
    }
}
