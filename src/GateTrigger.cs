/*
 * Opens the controlled gate while a Soldier sharing this trigger's tag overlaps it, and closes the
 * gate otherwise.
 */
using UnityEngine;

public class GateTrigger : MonoBehaviour
{
    public Gate controlledGate;
    bool isFriendlyPresent;

    private void FixedUpdate()
    {
        if (isFriendlyPresent)
        {
            controlledGate.Open();
        }
        else
        {
            controlledGate.Close();
        }

        // Cleared after use, so the gate closes on the first step with no matching soldier
        // reported.
        isFriendlyPresent = false;
    }

    /// <summary>
    /// Only opens gates for friendly battle troops right now.
    /// </summary>
    private void OnTriggerStay(Collider collider)
    {
        if (collider.gameObject.tag == tag && collider.gameObject.GetComponent<Soldier>())
        {
            isFriendlyPresent = true;
        }
    }
}
