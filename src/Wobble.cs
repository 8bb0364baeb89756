/*
 * Swings the local rotation on each axis as magnitude × sin(time × rate). With magnitude 10 and
 * rate 2, x runs between −10 and 10 degrees, repeating about every 3.14 seconds.
 */
using UnityEngine;

public class Wobble : MonoBehaviour
{
    public Vector3 rotationMagnitude;
    public Vector3 rotationRate;
	
	// Update is called once per frame
	void Update ()
    {
        Vector3 targetRotation = transform.localEulerAngles;
        targetRotation.x = rotationMagnitude.x * Mathf.Sin(Time.time * rotationRate.x);
        targetRotation.y = rotationMagnitude.y * Mathf.Sin(Time.time * rotationRate.y);
        targetRotation.z = rotationMagnitude.z * Mathf.Sin(Time.time * rotationRate.z);
        transform.localEulerAngles = targetRotation;
        
	}
}
