/*
 * Eases each door's local rotation toward its open or closed angles on every physics step,
 * depending on isOpen, which Open and Close set. Each step moves a fraction fixedDeltaTime *
 * moveRate of the remaining gap. At a 0.02 s step and moveRate 1, that is 2% per step, so doors
 * slow as they near their target.
 */
using UnityEngine;

public class Gate : MonoBehaviour
{
    public GateDoor[] gateDoors;
    public bool isOpen;

    public float moveRate = 1.0f;

    /// <summary>
    /// Per-door rotation targets; FixedUpdate reads only the eulers.
    /// </summary>
    [System.Serializable]
    public class GateDoor
    {
        public GameObject gateDoorObject;
        public Vector3 openEulers;
        public Vector3 closedEulers;
        public Vector3 openOffset;
        public Vector3 closedOffset;
    }


    private void Start()
    {

    }

    private void FixedUpdate()
    {
        if (isOpen)
        {
            foreach (GateDoor gateDoor in gateDoors)
            {
                gateDoor.gateDoorObject.transform.localEulerAngles = Vector3.Lerp(gateDoor.gateDoorObject.transform.localEulerAngles, gateDoor.openEulers, Time.fixedDeltaTime * moveRate);
            }
        }
        else
        {
            foreach (GateDoor gateDoor in gateDoors)
            {
                gateDoor.gateDoorObject.transform.localEulerAngles = Vector3.Lerp(gateDoor.gateDoorObject.transform.localEulerAngles, gateDoor.closedEulers, Time.fixedDeltaTime * moveRate);
            }
        }
    }

    public void Close()
    {
        isOpen = false;
    }

    public void Open()
    {
        isOpen = true;
    }
}
